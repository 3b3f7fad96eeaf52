/*
 * Writes each kind of card through CardModuleManager.Instance onto a card placed in EncoderDevice,
 * which the constructor points at a fresh temp folder, then reads it back and compares fields.
 * WriteAndRead and AssertCommon carry the round trip the tests share, and the builder methods make
 * the cards the tests write, compare and copy. EncoderDevice.Folder and the manager instance are
 * both static. So the constructor sets the device up before refreshing the instance, and Dispose
 * disposes the manager before it restores the folder and deletes the temp one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CardEncoder;
using SydeLix.MultiFamily.Card;
using Xunit;

namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// The card layer through CardModuleManager, over the encoder stand-in in a temp folder. The
    /// stand-in's folder is static, so every test class that uses it joins this collection.
    /// </summary>
    [Collection("CardEncoder")]
    public class CardModuleManagerTests : IDisposable
    {
        /// <summary>
        /// The card UID the encoder reports; every successful write and read in these tests is
        /// expected to carry it as CardId.
        /// </summary>
        private const uint Uid = 0x1234ABCD;
        /// <summary>
        /// Hotel id written into every built card; AssertCommon compares it back through HotelId.
        /// </summary>
        private const uint Hotel = 0x0A1B2C3D;
        /// <summary>
        /// Start and End carry a zero offset, so UtcDateTime hands SetTime the same wall-clock
        /// times, and DateTimeOffset equality on read compares instants, not offsets.
        /// </summary>
        private static readonly DateTimeOffset Start = new DateTimeOffset(2024, 5, 1, 15, 0, 0, TimeSpan.Zero);
        private static readonly DateTimeOffset End = new DateTimeOffset(2024, 5, 3, 11, 30, 0, TimeSpan.Zero);

        /// <summary>
        /// Captured when the instance is created, before the constructor replaces it, so Dispose
        /// can put the shared static value back for other test classes.
        /// </summary>
        private readonly string savedFolder = EncoderDevice.Folder;
        /// <summary>
        /// A new GUID per test instance keeps each test's encoder files apart; Dispose removes the
        /// folder with everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "card-encoder-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read on every use rather than stored, so each test talks to the instance RefreshInstance
        /// made in the constructor.
        /// </summary>
        private CardModuleManager Manager => CardModuleManager.Instance;

        public CardModuleManagerTests()
        {
            // Order matters: folder, then connection, then a card with Uid on the encoder, and
            // only then RefreshInstance, so each test starts with a connected encoder holding a
            // card.
            EncoderDevice.Folder = folder;
            EncoderDevice.Connected = true;
            EncoderDevice.PutCard(Uid);
            CardModuleManager.RefreshInstance();
        }

        public void Dispose()
        {
            // The manager goes first, while EncoderDevice still points at this test's folder; then
            // the static folder is restored and the temp folder removed recursively.
            CardModuleManager.Dispose();
            EncoderDevice.Folder = savedFolder;
            Directory.Delete(folder, true);
        }

        // One card of each kind, set up the way its caller sets it up.

        private static CardGuest Guest()
        {
            // The third argument, 2, is what the guest test reads back as BuildingId; the door
            // list 0, 3, 9 comes back as the set common-door bits.
            var card = new CardGuest(Hotel, 0x00C0FFEE, 2, 0x05);
            card.SetTime(Start.UtcDateTime, End.UtcDateTime);
            card.SetCommonDoor(new List<byte> { 0, 3, 9 });
            // Of each room the guest test compares the first, second and fourth constructor values
            // with FloorId, RoomId and SequenceNumber; room slots left unset read back with
            // FloorId 0 and are filtered out.
            var room = new GuestRoom(4, 12, 1, 7);
            room.SetCorridor(0);
            card.SetRoom(0, room);
            card.SetRoom(1, new GuestRoom(5, 2, 3, 8));
            return card;
        }

        private static CardMaster Master(CardType type)
        {
            // The write type chosen here reads back as its matching read type, which
            // MasterCard_ReadsBackAsItsReadType checks for both master kinds.
            var card = new CardMaster(type, Hotel, 0x55667788, 3, 0x0000BEEF);
            card.SetTime(Start.UtcDateTime, End.UtcDateTime);
            // The morning and afternoon windows are set, but no test here compares them; only the
            // common fields are checked.
            card.SetAm(TimeSpan.Zero, new TimeSpan(11, 59, 0));
            card.SetPm(new TimeSpan(13, 0, 0), new TimeSpan(23, 59, 0));
            return card;
        }

        private static CardStaffBuilding StaffBuildingCard()
        {
            var card = new CardStaffBuilding(0x0000BEEF, Hotel, 0x00000101, 4);
            // Given as 4, 1; the staff test expects GetBuildingIndex to return 1, 4, so the read
            // list comes back in ascending order, not in the order written.
            card.SetBuilding(new List<int> { 4, 1 });
            // A null door list is accepted, and the card still writes and reads back.
            card.SetCommonDoor(null);
            card.SetTime(Start.UtcDateTime, End.UtcDateTime);
            return card;
        }

        private static CardStaffFloor StaffFloorCard()
        {
            // The last argument, 3, is what the staff test reads back as BuildingId.
            var card = new CardStaffFloor(0x0000BEEF, Hotel, 0x00000102, 5, 3);
            card.SetTime(Start.UtcDateTime, End.UtcDateTime);
            // Select(o => o) hands SetCommonDoor a lazy sequence rather than a list, the same
            // shape StaffCard passes from door models.
            card.SetCommonDoor(new byte[] { 1, 2 }.Select(o => o));
            var floors = new List<int> { 2, 5, 7 };
            // Floors go into slots 0, 1 and 2 in list order; Convert.ToByte throws
            // OverflowException on any value above 255 instead of wrapping.
            for (int i = 0; i < floors.Count; i++)
            {
                card.SetFloor((uint)i, new StaffFloor(Convert.ToByte(floors[i])));
            }
            return card;
        }

        private static CardSetupParticular DeletePinCode()
        {
            // Sequence number 0. The delete-PIN and lock-clear cards share this class and read
            // type and differ in what IsPinCodeLockField reports after a read.
            var card = new CardSetupParticular(Hotel, 0x00000201, 0);
            card.SetPinCodeSetup(true, false, true, true, false);
            card.SetTime(Start.UtcDateTime, End.UtcDateTime);
            return card;
        }

        private static CardSetupParticular PinCodeLockClear()
        {
            var card = new CardSetupParticular(Hotel, 0x00000202, 0);
            card.SetTime(Start.UtcDateTime, End.UtcDateTime);
            // With lock and lock-clear both set, IsPinCodeLockField reads back true, while
            // DeletePinCode's setup reads back false.
            card.SetPinCodeLock(true, true);
            card.SetPinCodeLockClear(true, true);
            return card;
        }

        private static CardTenantProhibit TenantProhibit()
        {
            var card = new CardTenantProhibit(Hotel, 0x00000301);
            card.SetAction(2);
            // Only two numbers are set; the test drops zeros from GetProhibitCards, so the unused
            // entries read back as 0.
            card.SetProhibitCard(new List<ushort> { 0x1A2F, 7 });
            // Converting to local time and back to UTC hands SetTime UTC values, and AssertCommon
            // compares them with what reads back.
            card.SetTime(Start.LocalDateTime.ToUniversalTime(), End.LocalDateTime.ToUniversalTime());
            return card;
        }

        private BaseCard WriteAndRead(BaseCard card)
        {
            // Write returns the card as written, with CardId taken from the card on the encoder;
            // null means the write failed.
            BaseCard written = Manager.Write(card);
            Assert.NotNull(written);
            Assert.Equal(Uid, written.CardId);

            object read;
            // The object read must be of the same concrete class as the written card, not just any
            // BaseCard.
            Assert.True(Manager.Read(out read, true));
            Assert.IsType(card.GetType(), read);
            return (BaseCard)read;
        }

        private static void AssertCommon(BaseCard expected, BaseCard read, CardType type)
        {
            // The type is passed in because it differs from the written card's own: write types
            // read back as the matching IG_READ_ type.
            Assert.Equal(type, read.GetCardType());
            Assert.Equal(Uid, read.CardId);
            Assert.Equal(expected.HotelId, read.HotelId);
            Assert.StartsWith(read.HotelIdString, "0a1b2c3d5e6f708192a3b4c5");
            Assert.Equal(expected.CardNumber, read.CardNumber);
            Assert.Equal(expected.SequenceNumber, read.SequenceNumber);
            Assert.Equal(expected.BuildingId, read.BuildingId);
            // Cards that never had SetTime called are compared too, so both sides then hold their
            // unset times.
            Assert.Equal(expected.getStartTime(), read.getStartTime());
            Assert.Equal(expected.getEndTime(), read.getEndTime());
        }

        private static IEnumerable<int> SetBits(byte[] bits)
        {
            // BitArray numbers bits from the least significant bit of the first byte upward, eight
            // per byte: bytes 0x09, 0x02 give indexes 0, 3 and 9.
            return new BitArray(bits).Cast<bool>().Select((set, i) => set ? i : -1).Where(i => i >= 0);
        }

        [Fact]
        public void GuestCard_ReadsBackWithRoomsDoorsAndTimes()
        {
            CardGuest card = Guest();
            var read = (CardGuest)WriteAndRead(card);

            AssertCommon(card, read, CardType.IG_READ_GUEST);
            Assert.Equal(2, read.BuildingId);
            // Compared with the zero-offset Start directly as well, so the start survives the
            // round trip as the same instant.
            Assert.Equal(Start, read.getStartTime());
            // Each tuple is floor, room and sequence number, in slot order; slot 0 holds the room
            // with a corridor set, and that doesn't change what reads back here.
            Assert.Equal(new[] { (4, 12, 7), (5, 2, 8) },
                read.getRoom().Where(o => o.FloorId != 0).Select(o => ((int)o.FloorId, (int)o.RoomId, (int)o.SequenceNumber)));
            Assert.Equal(new[] { 0, 3, 9 }, SetBits(read.getCommonDoorBits()));
        }

        [Theory]
        [InlineData(CardType.IG_WRITE_MASTER_SUPERVISOR, CardType.IG_READ_MASTER_SUPERVISOR)]
        [InlineData(CardType.IG_WRITE_MASTER_OPEN, CardType.IG_READ_MASTER_OPEN)]
        public void MasterCard_ReadsBackAsItsReadType(CardType write, CardType read)
        {
            CardMaster card = Master(write);
            AssertCommon(card, WriteAndRead(card), read);
        }

        [Fact]
        public void StaffCards_ReadBackWithBuildingsAndFloors()
        {
            CardStaffBuilding building = StaffBuildingCard();
            BaseCard readBuilding = WriteAndRead(building);
            AssertCommon(building, readBuilding, CardType.IG_READ_STAFF_BUILDING);
            // The as-cast gives null if the index list isn't a List<int>, and null fails the
            // comparison.
            Assert.Equal(new List<int> { 1, 4 }, readBuilding.GetBuildingIndex() as List<int>);

            CardStaffFloor floor = StaffFloorCard();
            BaseCard readFloor = WriteAndRead(floor);
            AssertCommon(floor, readFloor, CardType.IG_READ_STAFF_FLOOR);
            Assert.Equal(3, readFloor.BuildingId);
            // Unused floor slots read back with FloorId 0, so only the three set slots are
            // compared, in slot order.
            Assert.Equal(new[] { 2, 5, 7 }, (readFloor.getFloors() as StaffFloor[]).Where(o => o.FloorId != 0).Select(o => (int)o.FloorId));
        }

        [Fact]
        public void SetupCards_ReadBackAsTheirReadType()
        {
            // These four are written without SetTime, so AssertCommon compares their unset times
            // and the test checks only the common fields and read type.
            var cards = new (BaseCard card, CardType type)[]
            {
                (new CardSetupBle(Hotel, 0x00000401, 6), CardType.IG_READ_SETUP_BLE),
                (new CardInitialize(Hotel, 0x00000402, 7), CardType.IG_READ_INITIALIZE_CARD),
                (new CardTurnPiece(Hotel, 0x00000403, 8), CardType.IG_READ_SETUP_TURNPIECE),
                (new CardCleanDone(Hotel, 0x00000404), CardType.IG_READ_STAFF_CLEANDONE),
            };
            foreach (var (card, type) in cards)
            {
                AssertCommon(card, WriteAndRead(card), type);
            }
        }

        [Fact]
        public void PinCodeCards_ReadBackWithTheirField()
        {
            CardSetupParticular delete = DeletePinCode();
            var readDelete = (CardSetupParticular)WriteAndRead(delete);
            AssertCommon(delete, readDelete, CardType.IG_READ_SETUP_PARTICULAR);
            // Both PIN-code cards read back as IG_READ_SETUP_PARTICULAR; this field is what tells
            // the delete card (false) from the lock-clear card (true).
            Assert.False(readDelete.IsPinCodeLockField());

            CardSetupParticular lockClear = PinCodeLockClear();
            var readLockClear = (CardSetupParticular)WriteAndRead(lockClear);
            AssertCommon(lockClear, readLockClear, CardType.IG_READ_SETUP_PARTICULAR);
            Assert.True(readLockClear.IsPinCodeLockField());
        }

        [Fact]
        public void TenantProhibitCard_ReadsBackWithActionAndNumbers()
        {
            CardTenantProhibit card = TenantProhibit();
            var read = (CardTenantProhibit)WriteAndRead(card);

            AssertCommon(card, read, CardType.IG_READ_TENANT_PROHIBIT);
            // The action number and both prohibited numbers come back; zero entries are the unused
            // part of the list.
            Assert.Equal(2, read.GetAction());
            Assert.Equal(new ushort[] { 0x1A2F, 7 }, read.GetProhibitCards().Where(no => no != 0));
        }

        [Fact]
        public void Erase_BlanksTheCard_SoAReadGivesNoCard()
        {
            // The card is written first so that Erase has something to blank.
            Assert.NotNull(Manager.Write(Guest()));

            // Erase reports the UID of the card it blanked.
            Assert.True(Manager.Erase(out uint uid));
            Assert.Equal(Uid, uid);

            BaseCard read;
            // A blanked card is a successful read with no card object: true with null, unlike the
            // no-card case where Read returns false.
            Assert.True(Manager.Read(out read));
            Assert.Null(read);
        }

        [Fact]
        public void Copy_WritesTheSameCardOntoAnotherCard()
        {
            // Read types that must be turned back into write types before writing; the PIN-code
            // and tenant prohibit cards are written as they read.
            var writeTypes = new Dictionary<CardType, CardType>
            {
                { CardType.IG_READ_GUEST, CardType.IG_WRITE_GUEST },
                { CardType.IG_READ_MASTER_SUPERVISOR, CardType.IG_WRITE_MASTER_SUPERVISOR },
                { CardType.IG_READ_STAFF_BUILDING, CardType.IG_WRITE_STAFF_BUILDING },
                { CardType.IG_READ_STAFF_FLOOR, CardType.IG_WRITE_STAFF_FLOOR },
            };
            var cards = new BaseCard[] { Guest(), Master(CardType.IG_WRITE_MASTER_SUPERVISOR), StaffBuildingCard(), StaffFloorCard(), PinCodeLockClear(), TenantProhibit() };
            foreach (BaseCard original in cards)
            {
                // Each round starts with the Uid card again, since the round before left the
                // 0x0BADCAFE card on the encoder.
                EncoderDevice.PutCard(Uid);
                Assert.NotNull(Manager.Write(original));
                // The raw bytes of the original card, kept to compare with the copy's bytes.
                EncoderDevice.Read(out _, out byte[] originalBytes);

                Assert.True(Manager.Read(out BaseCard card));
                if (writeTypes.TryGetValue(card.GetCardType(), out CardType writeType))
                    card.SetCardType(writeType);
                // A different card replaces the first one, so the copy can only get its CardId
                // from the new card.
                EncoderDevice.PutCard(0x0BADCAFE);
                BaseCard copy = Manager.Write(card);

                Assert.Equal(0x0BADCAFEu, copy.CardId);
                EncoderDevice.Read(out _, out byte[] copyBytes);
                // The bytes must match exactly, so nothing written depends on the UID of the card
                // it lands on.
                Assert.Equal(originalBytes, copyBytes);
                Assert.True(Manager.Read(out BaseCard read));
                Assert.Equal(original.GetType(), read.GetType());
                Assert.Equal(card.CardNumber, read.CardNumber);
            }
        }

        [Fact]
        public void NoEncoder_FailsEveryCall()
        {
            // With the encoder disconnected, the bool calls return false, Write returns null and
            // CheckCard gives a nonzero code.
            EncoderDevice.Connected = false;

            Assert.False(Manager.EncoderStatus());
            object a = null;
            Assert.False(Manager.Read(out a));
            Assert.Null(Manager.Write(Guest()));
            Assert.False(Manager.Erase(out _));
            Assert.NotEqual(0, Manager.CheckCard());
        }

        [Fact]
        public void NoCard_FailsReadWriteAndErase()
        {
            // The encoder stays connected but holds no card, so EncoderStatus still succeeds while
            // the card calls fail.
            EncoderDevice.TakeCard();

            Assert.True(Manager.EncoderStatus());
            object readData;
            Assert.False(Manager.Read(out readData, true));
            Assert.Null(Manager.Write(new CardTenantProhibit(Hotel, 1)));
            Assert.False(Manager.Erase(out _));
            Assert.NotEqual(0, Manager.CheckCard());
        }

        [Fact]
        public void CheckCard_Gives23UntilTheWrittenCardIsTaken()
        {
            // 0 with a card on the encoder and nothing written yet.
            Assert.Equal(0, Manager.CheckCard());
            BaseCard ret = Manager.Write(Guest());

            // After the write, checking with the written card's id gives 23 for as long as that
            // card stays on the encoder.
            Assert.Equal(23, Manager.CheckCard(ret.CardId));
            EncoderDevice.TakeCard();
            Assert.NotEqual(23, Manager.CheckCard(ret.CardId));
        }
    }
}
