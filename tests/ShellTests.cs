using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CardEncoder;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.LocalServer;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using Xunit;
using static SydeLix.MultiFamily.Tests.ApiFixture;

// The shell's jobs that run under Mono: the PMS link (LocalServerManager on loopback, and the
// handlers it queues on the UI dispatcher, called as it calls them with the reply read on a
// connected terminal), the card-read dialog on the encoder stand-in, and the kiosk password gate.
namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// Every test changes static singletons (Settings.Default, LocalServerManager.Instance,
    /// EncoderDevice, NetworkStatusManager), so xUnit must run the tests of this collection one at
    /// a time, never in parallel.
    /// </summary>
    [Collection("local")]
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// The id of the card put on the encoder; replies print it with X8 as eight uppercase hex
        /// digits, so 0x5EED0001 becomes 5EED0001.
        /// </summary>
        const uint Uid = 0x5EED0001;
        /// <summary>
        /// Sent as the ID field with a leading '+'; the KZ reply checked below carries it without
        /// the '+'.
        /// </summary>
        const string Phone = "821055551234";

        /// <summary>
        /// Read when the instance is built, before the constructor body changes it, so Dispose can
        /// restore it.
        /// </summary>
        readonly string savedFolder = EncoderDevice.Folder;
        /// <summary>
        /// A new folder per test instance, so card files never carry over between tests; Dispose
        /// deletes it with everything in it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "shell-encoder-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The five settings the tests change, captured before any test runs; Dispose assigns them
        /// back in one tuple deconstruction. Settings.Default.Ip is not in this tuple, so the
        /// client-mode test restores it itself.
        /// </summary>
        readonly (bool server, string port, string device, bool oracle, string key) saved =
            (Settings.Default.ServerMode, Settings.Default.Port, Settings.Default.Device, Settings.Default.OraclePms, Settings.Default.SessionKey);
        /// <summary>
        /// Stays null in tests that never open the link, such as the kiosk test; Dispose checks for
        /// that.
        /// </summary>
        Terminal terminal;

        static ShellTests()
        {
            // Under Mono the first method that names PopupManager (whose fields are WPF windows)
            // fails to compile with a TypeLoadException; after that, such methods compile and fail
            // only if they reach it. Take that first failure here, so the dialog commands run.
            try { _ = Commons.PopupManager.Instance; } catch (Exception) { }
        }

        public ShellTests()
        {
            // Runs before each test, because xUnit builds a new instance for every test.
            Init();
            new ViewModelLocator();
            Settings.Default.OraclePms = false;
            // The folder is set before Connected and PutCard so the card file lands in this test's
            // folder. RefreshInstance comes last, after the encoder has a card.
            EncoderDevice.Folder = folder;
            EncoderDevice.Connected = true;
            EncoderDevice.PutCard(Uid);
            CardModuleManager.RefreshInstance();
        }

        public void Dispose()
        {
            // The terminal is disposed first, so the link is stopped before the card module it
            // writes through is disposed.
            terminal?.Dispose();
            CardModuleManager.Dispose();
            EncoderDevice.Folder = savedFolder;
            Directory.Delete(folder, true);
            // OfflineCard and the offline KR test switch the network off. A failed assertion there
            // would skip switching it back, so it is reset here.
            NetworkStatusManager.Instance.IsOnline = true;
            (Settings.Default.ServerMode, Settings.Default.Port, Settings.Default.Device, Settings.Default.OraclePms, Settings.Default.SessionKey) = saved;
        }

        static T Vm<T>() => ServiceLocator.Current.GetInstance<T>();
        static BindingDataService Bds => SimpleIoc.Default.GetInstance<BindingDataService>();
        /// <summary>
        /// Create wraps the body in a frame, and the parser reads that frame back, so handlers get
        /// the same object a socket message would give them.
        /// </summary>
        static FidelioParser Msg(string body) => new FidelioParser(FidelioParser.Create(body));
        /// <summary>
        /// The timestamp format used in the GA, GD, A6 and A7 fields and in the replies, for
        /// example 2 PM as 14:00:00 after the date.
        /// </summary>
        static string At(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>A signed-in desk with one room loaded as the program loads it, and the room's PMS id.</summary>
        async Task<(PropertyModel Hotel, RoomModel Room, string Rn)> Desk()
        {
            // Keeps a terminal a test has already opened, so a second Desk call in a test does not
            // start a second link.
            terminal = terminal ?? new Terminal();
            await SignedInStaff();
            await NewTree();
            await Bds.RefreshData(true);
            // Single throws unless the loaded tree has exactly one property, one building, one
            // floor and one room. The PMS id built below therefore always names that room: with
            // VisualIndex 1 and 2 it is "120101".
            var property = Bds.Properties.Single();
            var building = property.Buildings.Single();
            // The PMS room id (IssueKeyViewModel.Search): property and building VisualIndex, then
            // the room name right-aligned in four characters padded with '0'.
            return (property, building.Floors.Single().Rooms.Single(), $"{property.VisualIndex}{building.VisualIndex}0101");
        }

        /// <summary>KR as the PMS sends it for a two-day stay; returns the booking id and the card id.</summary>
        async Task<(string BookId, string CardId)> IssueCard(string rn, string kc = "K1")
        {
            // The stay starts five minutes ahead, so it lies in the future when the handler checks
            // it.
            var start = Whole(DateTime.Now.AddMinutes(5));
            Handle(() => Vm<IssueKeyViewModel>().LocalServerIssueKey(
                Msg($"KR|WS01|KC{kc}|RN{rn}|GNLee|ID+{Phone}|KTN|GA{At(start)}|GD{At(start.AddDays(2))}|")));
            var reply = terminal.Reply();
            // The doubled braces survive interpolation as the {8} quantifier. The G# group takes
            // the booking id up to the next '|', and IN must be eight hex digits.
            var m = System.Text.RegularExpressions.Regex.Match(reply, $@"^KA\|WS01\|KC{kc}\|G#([^|]+)\|IN([0-9A-F]{{8}})\|ASOK\|CTOK\|$");
            Assert.True(m.Success, reply);
            // A late second reply from the handler is dropped here, so the caller's next Reply
            // reads its own answer.
            terminal.Drain();
            return (m.Groups[1].Value, m.Groups[2].Value);
        }

        /// <summary>
        /// A guest card for the room written by an offline KR (its hotel number is the start of the
        /// hotel id, as the card read matches it), for the day ahead.
        /// </summary>
        void OfflineCard(string rn)
        {
            // With the network off, the KR is booked from the local cache. The reply then has no
            // G# field, only the card id, which the assertion below checks.
            NetworkStatusManager.Instance.IsOnline = false;
            var start = Whole(DateTime.Now.AddMinutes(5));
            Handle(() => Vm<IssueKeyViewModel>().LocalServerIssueKey(
                Msg($"KR|WS01|KCO0|RN{rn}|GNLee|ID+{Phone}|KTN|GA{At(start)}|GD{At(start.AddDays(1))}|")));
            Assert.Equal($"KA|WS01|KCO0|IN{Uid:X8}|ASOK|CTOK|", terminal.Reply());
            NetworkStatusManager.Instance.IsOnline = true;
        }

        // ---------------- The PMS link ----------------

        [Fact]
        public void LA_over_the_socket_is_answered_with_the_time_and_other_devices_are_ignored()
        {
            // An empty Device answers every LA. A later step shows that a non-empty one answers
            // only LA messages whose KC field names it.
            Settings.Default.Device = "";
            terminal = new Terminal();
            terminal.Send("LA|DA261214|TI101010|");
            // The DA field in the reply is a full date and time, whatever date the request sent.
            Assert.Matches(@"^LA\|DA\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\|$", terminal.Reply());
            // A message split across two reads, and two messages in one read, are each answered.
            terminal.Write("\x02LA");
            // The pause makes the first half of the frame arrive in its own read. The next write
            // finishes that frame and carries two whole frames more, so three answers must come.
            Thread.Sleep(300);
            terminal.Write("|\x03\x02LA|\x03\x02LA|\x03");
            for (var i = 0; i < 3; i++) Assert.StartsWith("LA|DA", terminal.Reply());

            terminal.Dispose();
            Settings.Default.Device = "desk7";
            // Without the handshake, Terminal leaves Device as desk7. With it, Terminal would
            // clear Device and the filter would not be tested.
            terminal = new Terminal(handshake: false);
            terminal.Send("LA|KCdesk1|");
            // A KC naming another device gets no answer within 700 ms.
            Assert.Null(terminal.Reply(700));
            // KCDESK7 is answered although Device is "desk7", so the device name is matched
            // without regard to case.
            terminal.Send("LA|KCDESK7|");
            Assert.StartsWith("LA|DA", terminal.Reply());
        }

        [Fact]
        public void As_a_client_the_link_retries_a_refused_connection_until_the_PMS_takes_it()
        {
            var savedIp = Settings.Default.Ip;
            Settings.Default.ServerMode = false;
            Settings.Default.Ip = "127.0.0.1";
            var port = FreePort();
            Settings.Default.Port = port.ToString();
            LocalServerManager.Instance.Start();
            // For this second nothing listens on the port, so the link's first connection attempts
            // are refused.
            Thread.Sleep(1000); // refused: nothing listens yet
            var pms = new TcpListener(System.Net.IPAddress.Loopback, port);
            pms.Start();
            var accepted = pms.AcceptTcpClientAsync();
            try
            {
                // The link has up to 15 seconds to retry and reach the listener that now exists.
                Assert.True(accepted.Wait(15000));
            }
            finally
            {
                // Runs even when the wait times out, so the link and the listener never outlive
                // the test. Ip is restored here because Dispose does not restore it.
                LocalServerManager.Instance.Stop();
                pms.Stop();
                Settings.Default.Ip = savedIp;
            }
            // Reached only after the accept succeeded, so Result does not block.
            accepted.Result.Close();
        }

        [Fact]
        public async Task KR_books_the_room_and_writes_its_guest_card()
        {
            var (hotel, room, rn) = await Desk();
            var (bookId, cardId) = await IssueCard(rn);

            // The card id in the reply is Uid, the card the constructor put on the encoder.
            Assert.Equal(Uid.ToString("X8"), cardId);
            var booking = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, bookId)).Item2;
            Assert.Equal(room.Id, booking.Room.Id);
            Assert.Equal("Lee", booking.user.Name);
            Assert.Single(booking.Cards);
            // The card is read back from the encoder, so the checks below cover what was really
            // written and not only what was replied.
            Assert.True(CardModuleManager.Instance.Read(out BaseCard card));
            var guest = Assert.IsType<CardGuest>(card);
            // The hotel number the server gives the card is the start of the hotel id, as the card read finds it.
            Assert.StartsWith(guest.HotelIdString, hotel.HotelId);
            var slot = guest.getRoom().First();
            // The card's first room slot holds the room's FloorIndex and CardIndex.
            Assert.Equal((room.FloorIndex, room.CardIndex), ((int)slot.FloorId, (int)slot.RoomId));
        }

        [Fact]
        public async Task KP_issues_a_pin_code_on_a_new_booking()
        {
            var (hotel, _, rn) = await Desk();
            var start = Whole(DateTime.Now.AddHours(1));
            // Departure five minutes past an hour: an hour PIN runs to the next whole hour.
            var end = new DateTime(start.Year, start.Month, start.Day, start.Hour, 5, 0).AddDays(1);
            Handle(() => Vm<IssueKeyViewModel>().LocalServerIssueKey(
                Msg($"KR|WS02|KCP1|RN{rn}|GNLee|ID+{Phone}|KTN|A5hour|A6{At(start)}|A7{At(end)}|")));

            // The G# field holds the booking id, then '$', then the numeric PIN. [^|$] ends the
            // booking id at the '$'.
            var m = System.Text.RegularExpressions.Regex.Match(terminal.Reply(), @"^KA\|WS02\|KCP1\|G#([^|$]+)\$(\d+)\|.*ASOK\|CTOK\|$");
            Assert.True(m.Success);
            var booking = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, m.Groups[1].Value)).Item2;
            // Worked example: a start at 14:00 gives a departure of 14:05 the next day, and adding
            // 55 minutes gives 15:00, the next whole hour, which is the PIN's expected checkout.
            Assert.Equal(end.AddMinutes(55), Assert.Single(booking.Pincodes).CheckOutdLocatTime);
        }

        [Fact]
        public async Task KM_issues_a_mobile_key_and_answers_its_exchange_key()
        {
            var (hotel, _, rn) = await Desk();
            var start = Whole(DateTime.Now.AddMinutes(5));
            Handle(() => Vm<IssueKeyViewModel>().LocalServerIssueKey(
                Msg($"KR|WS03|KCM1|RN{rn}|GNLee|ID+{Phone}|KTN|CT#1|GA{At(start)}|GD{At(start.AddDays(1))}|")));

            // With CT#1 in the request, the G# field carries the booking id, then '$', then the
            // exchange key.
            var m = System.Text.RegularExpressions.Regex.Match(terminal.Reply(), @"^KA\|WS03\|KCM1\|G#([^|$]+)\$([^|]+)\|ASOK\|CTOK\|$");
            Assert.True(m.Success);
            var booking = (BookingModel)(await Sm.RequestBookingDetail(hotel.HotelId, m.Groups[1].Value)).Item2;
            Assert.Single(booking.MobileKeys);
        }

        [Fact]
        public async Task KZ_reads_the_card_back_with_its_booking_room_and_guest()
        {
            var (hotel, room, rn) = await Desk();
            var booking = await NewBooking(hotel, room);
            // The booking is made online first. The card is then written offline for the same
            // room, so the read has to find that booking by its card.
            OfflineCard(rn);

            // The first argument comes back as WS04 and the second as KCZ1 in the reply.
            Handle(() => Vm<CardReadViewModel>().CardProces("04", "Z1"));
            // The reply lists booking id, card id, room, the room's Sequence as A8, guest name and
            // phone, and the booking's own check-in and check-out times.
            Assert.Equal($"KA|WS04|KCZ1|G#{booking.Id}|IN{Uid:X8}|RN{rn}|A8{room.Sequence}|GNGuest|ID{Phone}" +
                $"|GA{At(booking.CheckIn)}|GD{At(booking.CheckOut)}|ASOK|CTOK|", terminal.Reply());
        }

        [Fact]
        public async Task KD_type_B_erases_the_card_then_deletes_the_booking()
        {
            var (hotel, _, rn) = await Desk();
            var (bookId, cardId) = await IssueCard(rn);

            // Type B answers twice: first with the erased card's id, then a plain ASOK once the
            // booking is gone.
            Handle(() => Vm<CardReadViewModel>().LocalCardDelete("05", "D1", bookId, "B"));
            Assert.Equal($"KA|WS05|KCD1|IN{cardId}|ASOK|CTOK|", terminal.Reply());
            Assert.Equal("KA|WS05|KCD1|ASOK|CTOK|", terminal.Reply());
            Assert.Equal((false, "404"), await Sm.RequestBookingDetail(hotel.HotelId, bookId));
            Assert.True(CardModuleManager.Instance.Read(out BaseCard card));
            // Read succeeds but yields no card, so the card was erased rather than taken off the
            // encoder.
            Assert.Null(card);
        }

        [Fact]
        public async Task KD_for_an_Oracle_PMS_deletes_the_rooms_bookings()
        {
            var (hotel, room, rn) = await Desk();
            var booking = await NewBooking(hotel, room);
            // Switched on only after the booking exists. With an Oracle PMS, KD names a room and
            // not a booking.
            Settings.Default.OraclePms = true;

            Handle(() => Vm<IssueKeyViewModel>().LocalBookingDelete(Msg($"KD|WS06|KCD2|RN{rn}|")));
            Assert.Equal("KA|WS06|KCD2|ASOK|CTOK|", terminal.Reply());
            Assert.Equal((false, "404"), await Sm.RequestBookingDetail(hotel.HotelId, booking.Id));
        }

        [Fact]
        public async Task RE_finds_the_rooms_bookings_by_room_and_the_room_by_booking()
        {
            var (hotel, room, rn) = await Desk();
            var booking = await NewBooking(hotel, room);
            var vm = Vm<IssueKeyViewModel>();

            var byRoom = Msg($"RE|WS07|KCR1|RN{rn}|GA{At(DateTime.Now)}|GD{At(DateTime.Now.AddDays(1))}|");
            // Without a G# field there is no booking id, so the handler has to search by RN and
            // the GA..GD window.
            Assert.Null(byRoom.GetBookingId());
            Handle(() => vm.LocalServerSearchReservation(byRoom));
            Assert.Equal($"RA|WS07|KCR1|G#{booking.Id}|ASOK|CTOK|", terminal.Reply());

            // The Ex handler goes the other way, from a G# booking id to its room and times.
            Handle(() => vm.LocalServerSearchReservationEx(Msg($"RE|WS07|KCR2|G#{booking.Id}|")));
            Assert.Equal($"RA|WS07|KCR2|RN{rn}|GA{At(booking.CheckIn)}|GD{At(booking.CheckOut)}|ASOK|CTOK|", terminal.Reply());
        }

        [Fact]
        public async Task KR_offline_books_locally_and_writes_the_card_from_the_cache()
        {
            var (hotel, room, rn) = await Desk();
            NetworkStatusManager.Instance.IsOnline = false;
            var start = Whole(DateTime.Now.AddMinutes(5));

            Handle(() => Vm<IssueKeyViewModel>().LocalServerIssueKey(
                Msg($"KR|WS08|KCO1|RN{rn}|GNLee|ID+{Phone}|KTN|GA{At(start)}|GD{At(start.AddDays(1))}|")));
            Assert.Equal($"KA|WS08|KCO1|IN{Uid:X8}|ASOK|CTOK|", terminal.Reply());
            // The booking is in the local database with the exact start time sent in GA.
            Assert.Contains(await DbManager.Instance.GetBooking(room.BuildingId, room.Id), b => b.CheckIn == start);
            Assert.True(CardModuleManager.Instance.Read(out BaseCard card));
            // Offline, the card's hotel number is the first eight characters of the hotel id.
            Assert.Equal(hotel.HotelId.Substring(0, 8), Assert.IsType<CardGuest>(card).HotelIdString);
        }

        [Fact]
        public async Task Link_replies_name_the_first_lookup_that_failed()
        {
            var (_, room, rn) = await Desk();
            var issue = Vm<IssueKeyViewModel>();
            var read = Vm<CardReadViewModel>();
            var start = Whole(DateTime.Now.AddMinutes(5));

            Handle(() => issue.LocalServerIssueKey(Msg($"KR|WS09|KC1|RN9999|ID+{Phone}|KTN|GA{At(start)}|GD{At(start.AddDays(1))}|")));
            // RN9999 names no room, so the answer is ASDN with CTNOROOM.
            Assert.Equal("KA|WS09|KC1|ASDN|CTNOROOM|", terminal.Reply());
            Handle(() => issue.LocalServerIssueKey(Msg($"KR|WS09|KC2|RN{rn}|ID+{Phone}|KTN|GAtomorrow|GD{At(start)}|")));
            // The room is known but "tomorrow" is not a timestamp, so the time check fails with
            // CTTIME.
            Assert.Equal("KA|WS09|KC2|ASDN|CTTIME|", terminal.Reply());
            Handle(() => issue.LocalServerSearchReservation(Msg("RE|WS09|KC3|RN9999|")));
            Assert.Equal("RA|WS09|KC3|ASDN|CTNOROOM|", terminal.Reply());
            Handle(() => issue.LocalServerSearchReservationEx(Msg("RE|WS09|KC4|G#no-such-booking|")));
            Assert.Equal("RA|WS09|KC4|ASDN|CTNOBOOK|", terminal.Reply());

            // Card delete request types: R without a booking id, M on a booking without mobile keys.
            Handle(() => read.LocalCardDelete("09", "5", null, "R"));
            // Card deletes report ASFAIL, where the lookups above report ASDN.
            Assert.Equal("KA|WS09|KC5|ASFAIL|CTNOBOOK|", terminal.Reply());
            var booking = await NewBooking(Bds.Properties.Single(), room);
            Handle(() => read.LocalCardDelete("09", "6", booking.Id, "M"));
            Assert.Equal("KA|WS09|KC6|ASFAIL|CTNOKEY|", terminal.Reply());

            // A card of another property, then no card at all; an Oracle PMS gets KZ replies.
            Assert.NotNull(CardModuleManager.Instance.Write(new CardGuest(0x0BADF00D, 1, 1, 0)));
            // A card from another property was written over Uid's card. The reply still names the
            // card id but fails with CTNOHOTEL.
            Handle(() => read.CardProces("09", "7"));
            Assert.Equal($"KA|WS09|KC7|IN{Uid:X8}|ASDN|CTNOHOTEL|", terminal.Reply());
            // With no card on the encoder and an Oracle PMS, the reply starts with KZ and reports
            // CTNOCARD.
            EncoderDevice.TakeCard();
            Settings.Default.OraclePms = true;
            Handle(() => read.CardProces("09", "8"));
            Assert.Equal("KZ|WS09|KC8|ASFAIL|CTNOCARD|", terminal.Reply());
        }

        // ---------------- The card-read dialog ----------------

        [Fact]
        public async Task Read_shows_the_guest_card_then_copy_and_erase_work_on_it()
        {
            var (hotel, room, rn) = await Desk();
            await NewBooking(hotel, room);
            OfflineCard(rn);
            var vm = Vm<CardReadViewModel>();

            vm.ReadCommand.Execute(null);
            // ReadCommand fills CardInfo asynchronously; at least eight lines means the read has
            // finished.
            await Until(() => vm.CardInfo?.Count >= 8);
            Assert.Contains($"{Resources.HotelName} : {hotel.Name}", vm.CardInfo);
            Assert.Contains(vm.CardInfo, l => l.StartsWith($"{Resources.Room} : {room.Name} "));
            Assert.Contains($"{Resources.CardId} : {Uid:X8} ({Uid})", vm.CardInfo);
            // The raw card bytes are kept, so the copy can be compared with them byte for byte.
            EncoderDevice.Read(out _, out byte[] original);

            // Copy and erase end in a message box, which Mono cannot show; the card work is done first.
            EncoderDevice.PutCard(0x0C0FFEE0);
            // The card with id 0x0C0FFEE0 has replaced the read card. The copy must write the read
            // card's data onto this card while it keeps its own id.
            WithoutPopup(() => vm.CopyCommand.Execute(null));
            EncoderDevice.Read(out uint copyId, out byte[] copy);
            Assert.Equal(0x0C0FFEE0u, copyId);
            Assert.Equal(original, copy);

            WithoutPopup(() => vm.DeleteCommand.Execute(null));
            // Erasing also clears the dialog's card lines.
            Assert.Null(vm.CardInfo);
            Assert.True(CardModuleManager.Instance.Read(out BaseCard erased));
            Assert.Null(erased);
        }

        [Fact]
        public async Task Checkout_erases_the_read_card_and_deletes_its_booking()
        {
            var (hotel, room, rn) = await Desk();
            var bookId = (await NewBooking(hotel, room)).Id;
            OfflineCard(rn);
            var vm = Vm<CardReadViewModel>();
            vm.ReadCommand.Execute(null);
            await Until(() => vm.CardInfo?.Count >= 8);

            // Checkout runs through Handle, so its continuations, including the message box Mono
            // cannot show, run on KeepingContext.
            Handle(() => vm.CheckoutCommand.Execute(null));
            // Polls until looking up the booking fails, because Checkout deletes it after the
            // handler returns.
            await Until(async () => (await Sm.RequestBookingDetail(hotel.HotelId, bookId)).Item1 == false);
            Assert.Null(vm.CardInfo);
            Assert.True(CardModuleManager.Instance.Read(out BaseCard erased));
            Assert.Null(erased);
        }

        // ---------------- The kiosk password gate ----------------

        [Fact]
        public async Task Kiosk_gate_closes_only_on_the_stored_password()
        {
            // A session is stored whose password is kiosk-pw and whose key is the one put in
            // SessionKey next.
            Assert.True(await DbManager.Instance.InsertSession("kiosk-1", "+821055559999", "kiosk-pw", "kiosk-key", DateTime.Now, "Kim"));
            Settings.Default.SessionKey = "kiosk-key";
            var vm = Vm<KioskModeDialogViewModel>();
            // The view model comes from the service locator and may be shared between tests, so
            // the error flag starts false here and the later check sees only this run.
            vm.IsErrorPwd = false;
            bool? closed = null;
            // closed stays null until RequestClose fires, then is true when the event args are
            // non-null.
            vm.RequestClose += (s, e) => closed = e != null;

            // A blank password is rejected at once: ErrorMessage is checked right after Execute,
            // without waiting.
            vm.Password = " ";
            vm.CheckCommand.Execute(null);
            Assert.Equal(Resources.EmptyPwd, vm.ErrorMessage);
            vm.Password = "wrong";
            vm.CheckCommand.Execute(null);
            // A wrong password is checked asynchronously, so the test polls for the error and then
            // checks the dialog stayed open.
            await Until(() => vm.ErrorMessage == Resources.ErrorPwd);
            Assert.True(vm.IsErrorPwd);
            Assert.Null(closed);

            vm.Password = "kiosk-pw";
            vm.CheckCommand.Execute(null);
            await Until(() => closed != null);
            Assert.True(closed);
            Assert.True(vm.DialogResult);
        }

        // ---------------- helpers ----------------

        static async Task Until(Func<bool> done) => await Until(() => Task.FromResult(done()));

        static async Task Until(Func<Task<bool>> done)
        {
            // Polls up to 200 times at 50 ms, about ten seconds. The final assertion evaluates the
            // condition once more, so a pass on the last poll still counts.
            for (var i = 0; i < 200 && !await done(); i++) await Task.Delay(50);
            Assert.True(await done(), "timed out");
        }

        /// <summary>
        /// Runs a command whose last step shows a message box: under Mono PopupManager cannot load
        /// (its fields are WPF windows), so only that failure is let through.
        /// </summary>
        static void WithoutPopup(Action command)
        {
            try { command(); }
            catch (Exception e)
            {
                // The innermost exception is tested, because the failure can arrive wrapped in
                // load or invocation exceptions.
                var inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                // Only the two exceptions Mono raises for the WPF window types pass. Any other
                // exception fails the test and shows its full text.
                Assert.True(inner is BadImageFormatException || inner is FileNotFoundException, e.ToString());
            }
        }

        /// <summary>
        /// Calls an async void handler as the dispatcher would run it: its continuations run on a
        /// context that keeps (rather than rethrows) what escapes them, such as the message box
        /// Mono cannot show.
        /// </summary>
        static void Handle(Action handler)
        {
            // The test thread's own context is restored in finally, so later awaits in the test do
            // not post to KeepingContext.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new KeepingContext());
            try { handler(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>
        /// Post runs each continuation on the thread pool through Send. Send installs this context
        /// while the callback runs, so awaits inside it come back here too, and it logs what
        /// escapes. An exception escaping an async void handler is raised on the captured context,
        /// so without this it would be thrown on a pool thread and end the test process.
        /// </summary>
        sealed class KeepingContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Send(d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception e) { L.Error(L.T.APP, "handler: " + e.Message); }
                finally { SetSynchronizationContext(previous); }
            }
        }

        /// <summary>
        /// A PMS terminal: LocalServerManager started in server mode on a free loopback port, and
        /// a client connected to it that reads the STX..ETX frames it is sent.
        /// </summary>
        sealed class Terminal : IDisposable
        {
            /// <summary>
            /// pending holds text received but not yet returned; it can hold part of a frame or
            /// several frames.
            /// </summary>
            readonly TcpClient client = new TcpClient();
            readonly NetworkStream stream;
            readonly StringBuilder pending = new StringBuilder();

            public Terminal(bool handshake = true)
            {
                // Each terminal gets server mode and a free port of its own. Device is cleared
                // only when the LA handshake has to be answered.
                Settings.Default.ServerMode = true;
                Settings.Default.Port = FreePort().ToString();
                if (handshake) Settings.Default.Device = "";
                LocalServerManager.Instance.Start();
                // The server must be running before the client connects, or Connect would be
                // refused.
                Assert.True(LocalServerManager.Status.Running);
                client.Connect("127.0.0.1", int.Parse(Settings.Default.Port));
                stream = client.GetStream();
                if (handshake)
                {
                    // The link answers LA at once, which also shows the server has taken the client.
                    Send("LA|");
                    Assert.StartsWith("LA|DA", Reply());
                }
            }

            public void Send(string body) => Write(FidelioParser.Create(body));

            public void Write(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }

            /// <summary>The next frame's body, or null if none comes within the time.</summary>
            public string Reply(int timeoutMs = 15000)
            {
                // The deadline covers the whole call, across several reads, not each read alone.
                var until = DateTime.Now.AddMilliseconds(timeoutMs);
                var buffer = new byte[4096];
                while (true)
                {
                    var text = pending.ToString();
                    int begin = text.IndexOf('\x02'), end = text.IndexOf('\x03');
                    // A frame counts only when an ETX follows its STX. Anything before the STX is
                    // dropped with the frame. Example: from "\x02LA|\x03\x02LA" it returns "LA|"
                    // and keeps "\x02LA".
                    if (begin >= 0 && end > begin)
                    {
                        pending.Remove(0, end + 1);
                        return text.Substring(begin + 1, end - begin - 1);
                    }
                    var left = (int)(until - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) return null;
                    // Each read may block only for the time left, so the call ends near its
                    // deadline.
                    client.Client.ReceiveTimeout = left;
                    try
                    {
                        // A read that times out throws IOException, and a closed connection
                        // returns 0; both end the call with null.
                        var n = stream.Read(buffer, 0, buffer.Length);
                        if (n <= 0) return null;
                        pending.Append(Encoding.UTF8.GetString(buffer, 0, n));
                    }
                    catch (IOException) { return null; }
                }
            }

            /// <summary>Drops what else arrives within a moment (a handler's late second reply).</summary>
            public void Drain()
            {
                // Returns after the first 700 ms in which no frame arrives.
                while (Reply(700) != null) { }
            }

            public void Dispose()
            {
                // The client is closed before the link is stopped, so the server does not wait on
                // an open connection.
                client.Close();
                LocalServerManager.Instance.Stop();
            }
        }
    }
}
