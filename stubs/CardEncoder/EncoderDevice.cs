// Stand-in for the RF card encoder, the desk device that reads, writes and erases the door lock
// cards. It holds one card in a folder, EncoderDevice.Folder: the CARD_ENCODER_DIR environment
// variable, else %LOCALAPPDATA%\SydeLix\CardEncoder.
// - The encoder counts as plugged in while the file "encoder" is in the folder (Connected).
// - A card lies on it while the file "card" is there: the card's id (8 hex digits) on the first
//   line, its data (hex, empty for a blank card) on the second. PutCard lays a blank card with a
//   given id, TakeCard takes it away.
using System;
using System.IO;

namespace CardEncoder
{
    public static class EncoderDevice
    {
        public const int OK = 0;
        public const int NO_ENCODER = 1;
        public const int NO_CARD = 2;

        public static string Folder { get; set; } = Environment.GetEnvironmentVariable("CARD_ENCODER_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SydeLix", "CardEncoder");

        private static string EncoderFile => Path.Combine(Folder, "encoder");
        private static string CardFile => Path.Combine(Folder, "card");

        public static bool Connected
        {
            get { return File.Exists(EncoderFile); }
            set
            {
                if (value)
                {
                    Directory.CreateDirectory(Folder);
                    File.WriteAllText(EncoderFile, "");
                }
                else
                {
                    File.Delete(EncoderFile);
                }
            }
        }

        public static void PutCard(uint id)
        {
            Directory.CreateDirectory(Folder);
            Save(id, new byte[0]);
        }

        public static void TakeCard()
        {
            File.Delete(CardFile);
        }

        /// <summary>
        /// OK when a card lies on a plugged-in encoder, else NO_ENCODER or NO_CARD.
        /// </summary>
        public static int Status()
        {
            if (!Connected)
                return NO_ENCODER;
            return File.Exists(CardFile) ? OK : NO_CARD;
        }

        public static int Read(out uint id, out byte[] data)
        {
            id = 0;
            data = null;
            int status = Status();
            if (status != OK)
                return status;

            string[] lines = File.ReadAllLines(CardFile);
            id = Convert.ToUInt32(lines[0], 16);
            data = FromHex(lines.Length > 1 ? lines[1] : "");
            return OK;
        }

        public static int Write(byte[] data, out uint id)
        {
            int status = Read(out id, out _);
            if (status == OK)
                Save(id, data);
            return status;
        }

        public static int Erase(out uint id)
        {
            return Write(new byte[0], out id);
        }

        private static void Save(uint id, byte[] data)
        {
            File.WriteAllLines(CardFile, new[] { id.ToString("X8"), BitConverter.ToString(data).Replace("-", "") });
        }

        private static byte[] FromHex(string hex)
        {
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return data;
        }
    }
}
