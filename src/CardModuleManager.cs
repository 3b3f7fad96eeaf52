using System;
using CardEncoder;
using SydeLix.MultiFamily.Card;

namespace SydeLix.MultiFamily
{
    /// <summary>
    /// The card layer's door to the RF card encoder: reads, writes and erases the card on it.
    /// Calls are serialized, since the desk and the PMS link use the encoder from different
    /// threads.
    /// </summary>
    public class CardModuleManager
    {
        /// <summary>
        /// CheckCard(cardId): the card with that id is still on the encoder.
        /// </summary>
        private const int CARD_NOT_REMOVED = 23;

        private static readonly object instanceLock = new object();
        private static CardModuleManager instance;

        private static readonly object deviceLock = new object();

        public static CardModuleManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return instance ?? (instance = new CardModuleManager());
                }
            }
        }

        private CardModuleManager()
        {
            L.Info(L.T.APP, $"Card encoder at {EncoderDevice.Folder}, connected: {EncoderDevice.Connected}");
        }

        public static void RefreshInstance()
        {
            lock (instanceLock)
            {
                instance = new CardModuleManager();
            }
        }

        public static void Dispose()
        {
            lock (instanceLock)
            {
                instance = null;
            }
        }

        public bool EncoderStatus()
        {
            return EncoderDevice.Connected;
        }

        /// <summary>
        /// Reads the card on the encoder. False when there is no encoder or no card. True when a
        /// card is there; card is then the card read, or null when the card is blank (a new or an
        /// erased card), holds a kind this program does not know, or is not a T. So a blank card
        /// passes the callers' "is a card there" check before a write.
        /// With quiet set (the caller only checks for a card) a failure is logged as debug, not
        /// as a warning.
        /// </summary>
        public bool Read<T>(out T card, bool quiet = false) where T : class
        {
            card = null;
            lock (deviceLock)
            {
                try
                {
                    int status = EncoderDevice.Read(out uint id, out byte[] data);
                    if (status != EncoderDevice.OK)
                    {
                        Log(quiet, $"Card read failed: {StatusText(status)}");
                        return false;
                    }

                    BaseCard read = BaseCard.FromBytes(data);
                    if (read == null)
                    {
                        L.Debug(L.T.APP, $"Card {id:X8} is blank or of an unknown kind");
                        return true;
                    }

                    read.CardId = id;
                    card = read as T;
                    return true;
                }
                catch (Exception ex)
                {
                    L.Error(L.T.APP, $"Card read failed: {ex}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the card onto the card on the encoder. Returns the card with its CardId set to
        /// that card's id, or null when the write failed.
        /// </summary>
        public BaseCard Write(BaseCard card)
        {
            lock (deviceLock)
            {
                try
                {
                    int status = EncoderDevice.Write(card.ToBytes(), out uint id);
                    if (status != EncoderDevice.OK)
                    {
                        L.Warn(L.T.APP, $"Card write failed: {StatusText(status)}");
                        return null;
                    }

                    card.CardId = id;
                    L.Info(L.T.APP, $"Card {id:X8} written: {card.GetCardType()} {card.CardNumber:X8}");
                    return card;
                }
                catch (Exception ex)
                {
                    L.Error(L.T.APP, $"Card write failed: {ex}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Blanks the card on the encoder; uid is its id.
        /// </summary>
        public bool Erase(out uint uid)
        {
            uid = 0;
            lock (deviceLock)
            {
                try
                {
                    int status = EncoderDevice.Erase(out uid);
                    if (status != EncoderDevice.OK)
                    {
                        L.Warn(L.T.APP, $"Card erase failed: {StatusText(status)}");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    L.Error(L.T.APP, $"Card erase failed: {ex}");
                    return false;
                }
            }
        }

        /// <summary>
        /// 0 when a card is on the encoder, else EncoderDevice.NO_ENCODER or NO_CARD.
        /// </summary>
        public int CheckCard()
        {
            lock (deviceLock)
            {
                return EncoderDevice.Status();
            }
        }

        /// <summary>
        /// 23 while the card with this id is still on the encoder, else what CheckCard() gives.
        /// </summary>
        public int CheckCard(uint cardId)
        {
            lock (deviceLock)
            {
                int status = EncoderDevice.Read(out uint id, out _);
                if (status == EncoderDevice.OK && id == cardId)
                    return CARD_NOT_REMOVED;
                return status;
            }
        }

        private static void Log(bool quiet, string message)
        {
            if (quiet)
                L.Debug(L.T.APP, message);
            else
                L.Warn(L.T.APP, message);
        }

        private static string StatusText(int status)
        {
            return status == EncoderDevice.NO_ENCODER ? "no encoder" : status == EncoderDevice.NO_CARD ? "no card" : $"status {status}";
        }
    }
}
