/*
 * Builds and parses the packets of an exchange under command 85, keeping each packet in two
 * buffers: m_rawBuf holds an 8-byte header, then the command, the kind and a payload, and CommBuf
 * holds the wire form. To build a packet, a Make method calls SetCode to draw a random code and
 * three keys. It then writes the command, the kind and length-prefixed fields through MakeData,
 * which scrambles every byte from offset 8 by its position. Finally MakeCommBuf escapes that body
 * into CommBuf and puts the body's wire length as four digits at the front. Receiving runs in
 * reverse: the caller fills CommBuf and records its length, AnalLeadingBytes reads length, code
 * and keys from the header, AnalCommBuf unescapes into m_rawBuf, and the Get methods unscramble
 * fields through AnalData. m_dataOK gates most getters and becomes true only after a complete
 * build or parse.
 */
namespace Drameza.Server.PacketLib
{
    using System;

    /// <summary>
    /// One instance holds one packet at a time; every Make call overwrites both buffers and the
    /// code and key state, so a packet must be sent or read before the next build or parse on the
    /// same instance.
    /// </summary>
    public class Packet00
    {
        /// <summary>
        /// Command byte written by every fixed-layout Make method; BuildRequestPacket takes its
        /// command from the caller instead.
        /// </summary>
        private const int _HS_PK00_COMMAND_URL = 85;
        /// <summary>
        /// Selectors for CheckBufferSize: 0 picks CommBuf and 1 picks m_rawBuf; any other value
        /// makes it return false.
        /// </summary>
        private const int _HS_PK00_BUF_COMM = 0;
        private const int _HS_PK00_BUF_RAW = 1;
        /// <summary>
        /// Header offsets: bytes 0 to 3 hold the four-digit body length, byte 4 the code digit,
        /// bytes 5 to 7 the three keys, byte 8 the command, byte 9 the kind, and the payload starts
        /// at byte 10.
        /// </summary>
        private const int _HS_CLS_AREA_I = 4;
        private const int _HS_CD1_AREA_I = 5;
        private const int _HS_CD2_AREA_I = 6;
        private const int _HS_CD3_AREA_I = 7;
        private const int _HS_COM_AREA_I = 8;
        private const int _HS_SUB_AREA_I = 9;
        private const int _HS_DAT_AREA_I = 10;
        /// <summary>
        /// Offset of the first scrambled byte; MakeData and AnalData subtract it, so the command
        /// byte is key position 0, the kind byte position 1 and the first payload byte position 2.
        /// </summary>
        private const int _HS_DEC_AREA_I = 8;
        /// <summary>
        /// Wire form of the packet. It is a public field that CheckBufferSize may replace with a
        /// larger array, so callers must read it again after SetBufferSize, SetDataLength or any
        /// Make call rather than keep an old reference.
        /// </summary>
        public byte[] CommBuf;
        /// <summary>
        /// Allocated size of CommBuf; m_commDataLen counts the bytes in use, not including the
        /// trailing zero.
        /// </summary>
        private int m_commBufSize = 0;
        private int m_commDataLen = 0;
        /// <summary>
        /// Three keys chosen by SetCode or read by AnalLeadingBytes; MakeData and AnalData pick one
        /// by position modulo 3.
        /// </summary>
        private int[] m_cd = new int[3];
        /// <summary>
        /// Packet before escaping: the header, then scrambled command, kind and payload, followed
        /// by a zero byte at m_rawDataLen that the length does not count.
        /// </summary>
        private byte[] m_rawBuf;
        private int m_rawBufSize;
        private int m_rawDataLen;
        /// <summary>
        /// True only after a Make method or AnalCommBuf has finished; every Make clears it first,
        /// so a failed build leaves the packet unreadable rather than half-built.
        /// </summary>
        private bool m_dataOK;
        /// <summary>
        /// Plain, unscrambled command and kind; the Get methods branch on m_kind.
        /// </summary>
        public int m_command;
        public int m_kind;
        /// <summary>
        /// Count of wire bytes after the 8-byte header, computed on send and read from the header
        /// on receive.
        /// </summary>
        private int m_length;
        /// <summary>
        /// Code 0 to 9 selecting the byte transform in MakeData and AnalData; code modulo 5 also
        /// decides how the keys are drawn and stored in the header.
        /// </summary>
        private int m_code;
        /// <summary>
        /// Per-instance generator used for the code, the keys and the random filler in digit and
        /// escape characters.
        /// </summary>
        private Random rnd = new Random();

        public Packet00()
        {
            this.m_dataOK = false;
            this.m_rawBufSize = 128;
            this.m_rawBuf = new byte[this.m_rawBufSize];
            this.m_rawDataLen = 0;
            // CommBuf starts at twice the raw size because escaping can turn each body byte into
            // two.
            this.m_commBufSize = this.m_rawBufSize * 2;
            this.CommBuf = new byte[this.m_commBufSize];
            this.m_commDataLen = 0;
        }

        /// <summary>
        /// Zeroes both buffers over their whole allocated size and marks the packet invalid; code,
        /// keys, m_command and m_kind keep their values.
        /// </summary>
        public void ClearBuf()
        {
            Array.Clear(this.CommBuf, 0, this.m_commBufSize);
            Array.Clear(this.m_rawBuf, 0, this.m_rawBufSize);
            this.m_commDataLen = 0;
            this.m_rawDataLen = 0;
            this.m_dataOK = false;
        }

        /// <summary>
        /// Reports the wire length only for a valid packet, so a length recorded with SetDataLength
        /// before AnalCommBuf still reads as 0 here.
        /// </summary>
        public int GetDataLength()
        {
            if (this.m_dataOK)
            {
                return this.m_commDataLen;
            }
            return 0;
        }

        /// <summary>
        /// Used on receive to record how many bytes the caller put in CommBuf; it grows CommBuf
        /// first and ignores the length if growing fails. m_dataOK is not changed.
        /// </summary>
        public void SetDataLength(int length)
        {
            if (this.CheckBufferSize(_HS_PK00_BUF_COMM, length))
            {
                this.m_commDataLen = length;
            }
        }

        /// <summary>
        /// Grows CommBuf so a caller can read wire bytes into it; it never shrinks it, and returns
        /// false only if resizing throws.
        /// </summary>
        public bool SetBufferSize(int newSize)
        {
            return this.CheckBufferSize(_HS_PK00_BUF_COMM, newSize);
        }

        /// <summary>
        /// Gives zeros and false while no valid packet is held, so callers cannot mistake stale
        /// values from an unfinished build for a real command.
        /// </summary>
        public bool GetCommandKind(out int command, out int kind)
        {
            if (!this.m_dataOK)
            {
                command = 0;
                kind = 0;
                return false;
            }
            command = this.m_command;
            kind = this.m_kind;
            return true;
        }

        /// <summary>
        /// Generic builder: each field is written as a two-digit length and its characters, then
        /// each flag as one digit character. Fields must be 1 to 99 characters because the length
        /// has two digits. For fields "AB" and "C" and one flag the size is 4 + 3 + 1 flag + 1
        /// terminator = 9, so the raw buffer must hold 10 + 9 = 19 bytes.
        /// </summary>
        public bool BuildRequestPacket(char command, char kind, string[] fields, bool[] flags)
        {
            int fieldCount = fields.Length;
            int flagCount = flags.Length;
            int index;
            // Cleared before any check, so an early return leaves the packet marked invalid.
            this.m_dataOK = false;
            int length = 0;
            for (index = 0; index < fieldCount; index++)
            {
                // A null or empty field fails here, before anything but m_dataOK has changed.
                if (string.IsNullOrEmpty(fields[index]) || fields[index].Length > 99)
                {
                    return false;
                }
                length += 2 + fields[index].Length;
            }
            length++;
            length += flags.Length;
            // Only the raw buffer is sized here; MakeCommBuf sizes CommBuf once the escaped length
            // is known.
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            // SetCode must come before SetCommands and the payload writes, because MakeData
            // scrambles each byte with the code and keys it draws.
            this.SetCode();
            this.m_command = command;
            this.m_kind = kind;
            this.SetCommands(this.m_command, this.m_kind);
            // Payload writing starts right after the kind byte.
            this.m_rawDataLen = _HS_DAT_AREA_I;
            for (index = 0; index < fieldCount; index++)
            {
                length = fields[index].Length;
                // Length digits and text are each scrambled for their own offsets, so the same
                // field placed at another offset gives different bytes.
                this.SetLength(this.m_rawDataLen, length, 2);
                this.m_rawDataLen += 2;
                length = this.SetString(this.m_rawDataLen, fields[index]);
                this.m_rawDataLen += length;
            }
            for (index = 0; index < flagCount; index++)
            {
                int flagValue;
                if (flags[index])
                {
                    flagValue = 1;
                }
                else
                {
                    flagValue = 0;
                }
                // A flag goes through SetLength with width 1, so it is sent as a scrambled digit
                // character, not as a raw 0 or 1 byte.
                this.SetLength(this.m_rawDataLen, flagValue, 1);
                this.m_rawDataLen++;
            }
            // The terminator is written after the last payload byte but m_rawDataLen is not
            // advanced, so MakeCommBuf does not send it.
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Reads a reply whose layout depends on m_kind. Kind 0x73 carries num_fields strings with
        /// three-digit lengths, then num_flags digit flags. Kind 0x65 carries a three-digit error
        /// code above 0, and 0x77 a four-digit delay. For 0x65 and 0x77 fields still gets
        /// num_fields empty strings, so the wrappers can index it whenever this returns true, while
        /// flags stays empty. Any other kind, or a short or zero-length field, returns false.
        /// </summary>
        public bool GetResponsePacket(int num_fields, out string[] fields, int num_flags, out bool[] flags, out int error, out int delayTime)
        {
            int index;
            int length;
            System.Collections.Generic.List<string> data = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<bool> flagList = new System.Collections.Generic.List<bool>();
            // Both arrays are assigned empty first so every return path has them set; a failure
            // while reading flags still leaves the fields read so far in fields.
            fields = data.ToArray();
            flags = flagList.ToArray();
            error = 0;
            delayTime = 0;
            Console.WriteLine("0");
            if (!this.m_dataOK)
            {
                return false;
            }
            // Only m_kind is tested; m_command is not compared with any expected value.
            if (this.m_kind == 0x73)
            {
                Console.WriteLine("1");
                index = _HS_DAT_AREA_I;
                for (int fieldIndex = 0; fieldIndex < num_fields; fieldIndex++)
                {
                    // The three length digits must lie inside the decoded data before they are
                    // read.
                    if (this.m_rawDataLen < (index + 3))
                    {
                        return false;
                    }
                    length = this.GetLength(index, 3);
                    // A zero length is refused, so a 0x73 reply cannot carry an empty field.
                    if (length <= 0)
                    {
                        return false;
                    }
                    index += 3;
                    if (this.m_rawDataLen < (index + length))
                    {
                        return false;
                    }
                    byte[] bytes = new byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        // Each byte is unscrambled with its absolute offset, the same one MakeData
                        // used when the packet was built.
                        bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                        index++;
                    }
                    // ASCII decoding turns any byte above 0x7F into a question mark.
                    string str = System.Text.Encoding.ASCII.GetString(bytes);
                    data.Add(str);
                }
                fields = data.ToArray();
                Console.WriteLine("2");
                for (int flagIndex = 0; flagIndex < num_flags; flagIndex++)
                {
                    length = 1;
                    if (this.m_rawDataLen < (index + length))
                    {
                        return false;
                    }
                    // Any digit is accepted; only 1 becomes true.
                    int value = this.GetLength(index, length);
                    if (value < 0)
                    {
                        return false;
                    }
                    index += length;
                    flagList.Add(value == 1);
                }
                Console.WriteLine("3");
                flags = flagList.ToArray();
                error = 0;
                return true;
            }
            if (this.m_kind == 0x65)
            {
                Console.WriteLine("error?");
                index = _HS_DAT_AREA_I;
                if (this.m_rawDataLen < (index + 3))
                {
                    return false;
                }
                Console.WriteLine("error?2");
                // Error codes run from 1 to 999; a code of 0 fails the read.
                int errorCode = this.GetLength(index, 3);
                if (errorCode <= 0)
                {
                    return false;
                }
                Console.WriteLine("error?3");
                for (int i = 0; i < num_fields; i++)
                {
                    data.Add("");
                }
                error = errorCode;
                fields = data.ToArray();
                return true;
            }
            if (this.m_kind != 0x77)
            {
                return false;
            }
            index = _HS_DAT_AREA_I;
            if (this.m_rawDataLen < (index + 4))
            {
                return false;
            }
            // The delay is four decimal digits, 0 to 9999, and 0 is accepted.
            int delay = this.GetLength(index, 4);
            if (delay < 0)
            {
                return false;
            }
            for (int i = 0; i < num_fields; i++)
            {
                data.Add("");
            }
            delayTime = delay;
            fields = data.ToArray();
            return true;
        }

        /// <summary>
        /// Reads the layout MakeDataRequestURL writes: four strings, each with a two-digit length,
        /// returned in product, key, version, last-update order. m_kind is not checked, so any
        /// valid packet of that shape is read.
        /// </summary>
        public bool GetDataRequestURL(out string product, out string key, out string version, out string lastUpdate)
        {
            product = "";
            key = "";
            version = "";
            lastUpdate = "";
            if (!this.m_dataOK)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            // Each pass reads two length digits, checks that the text fits the decoded data, and
            // unscrambles the text at its own offsets.
            for (int i = 0; i < 4; i++)
            {
                if (this.m_rawDataLen < (index + 2))
                {
                    return false;
                }
                int length = this.GetLength(index, 2);
                // A zero length fails the read, matching the writer, which refuses empty strings.
                if (length <= 0)
                {
                    return false;
                }
                index += 2;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                byte[] bytes = new byte[length];
                for (int j = 0; j < length; j++)
                {
                    bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                switch (i)
                {
                    case 0:
                        product = System.Text.Encoding.ASCII.GetString(bytes);
                        break;

                    case 1:
                        key = System.Text.Encoding.ASCII.GetString(bytes);
                        break;

                    case 2:
                        version = System.Text.Encoding.ASCII.GetString(bytes);
                        break;

                    case 3:
                        lastUpdate = System.Text.Encoding.ASCII.GetString(bytes);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a kind 0x65 reply whose payload is the error as three digits; values above 999
        /// keep only their last three digits, so 1234 is sent as 234. The readers reject a code of
        /// 0.
        /// </summary>
        public bool MakeDataUpdateError(int error)
        {
            this.m_dataOK = false;
            int length = 3;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x65;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            this.SetLength(this.m_rawDataLen, error, 3);
            this.m_rawDataLen += 3;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Builds a kind 0x61 reply carrying one string with a three-digit length; a 20-character
        /// URL needs 10 + 20 + 3 + 1 = 34 raw bytes.
        /// </summary>
        public bool MakeDataUpdateURL(string url)
        {
            this.m_dataOK = false;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            int length = url.Length;
            length += 3;
            // One more byte for the zero terminator.
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x61;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            // length is reused: from here it is the URL's own length that goes into the
            // three-digit field.
            length = url.Length;
            this.SetLength(this.m_rawDataLen, length, 3);
            this.m_rawDataLen += 3;
            length = this.SetString(this.m_rawDataLen, url);
            this.m_rawDataLen += length;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Builds a kind 0x6e reply with no payload, so m_rawDataLen stays at 10; GetDataUpdateURL
        /// accepts this kind only when the length is exactly 10.
        /// </summary>
        public bool MakeDataUpdateNone()
        {
            this.m_dataOK = false;
            int length = 11;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x6e;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Builds a kind 0x71 request of four non-empty strings, each preceded by a two-digit
        /// length, the layout GetDataRequestURL reads. A string over 99 characters keeps only the
        /// last two digits of its length while all its characters are still written.
        /// </summary>
        public bool MakeDataRequestURL(string product, string key, string version, string lastUpdate)
        {
            int index;
            string[] strArray = new string[] { product, key, version, lastUpdate };
            this.m_dataOK = false;
            int length = 0;
            for (index = 0; index < 4; index++)
            {
                if (string.IsNullOrEmpty(strArray[index]))
                {
                    return false;
                }
                length += 2 + strArray[index].Length;
            }
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x71;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            for (index = 0; index < 4; index++)
            {
                length = strArray[index].Length;
                this.SetLength(this.m_rawDataLen, length, 2);
                this.m_rawDataLen += 2;
                length = this.SetString(this.m_rawDataLen, strArray[index]);
                this.m_rawDataLen += length;
            }
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Reads the replies of MakeDataUpdateURL, MakeDataUpdateNone and MakeDataUpdateError:
        /// update is true only for 0x61 with a URL, false with error 0 for 0x6e, and false with
        /// error set for 0x65.
        /// </summary>
        public bool GetDataUpdateURL(out bool update, out string url, out int error)
        {
            update = false;
            error = 0;
            url = "";
            if (!this.m_dataOK)
            {
                return false;
            }
            if (this.m_kind == 0x61)
            {
                int index = _HS_DAT_AREA_I;
                if (this.m_rawDataLen < (index + 3))
                {
                    return false;
                }
                int length = this.GetLength(index, 3);
                if (length <= 0)
                {
                    return false;
                }
                index += 3;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                byte[] bytes = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                url = System.Text.Encoding.ASCII.GetString(bytes);
                update = true;
                error = 0;
                return true;
            }
            if (this.m_kind == 0x6e)
            {
                if (this.m_rawDataLen != _HS_DAT_AREA_I)
                {
                    return false;
                }
                url = "";
                update = false;
                error = 0;
                return true;
            }
            if (this.m_kind != 0x65)
            {
                return false;
            }
            if (this.m_rawDataLen < (_HS_DAT_AREA_I + 3))
            {
                return false;
            }
            // The error code is the only payload, so it is read straight from offset 10 without a
            // running index.
            int errorCode = this.GetLength(_HS_DAT_AREA_I, 3);
            if (errorCode <= 0)
            {
                return false;
            }
            url = "";
            update = false;
            error = errorCode;
            return true;
        }

        /// <summary>
        /// Reads three two-digit-length strings and a one-digit flag, the shape written by
        /// MakeDataRequestKeyAndURL, MakeDataRequestProductVersion and BuildRequestPacket with
        /// three fields and one flag. m_kind is not looked at, so those are not told apart here.
        /// </summary>
        public bool GetDataRequestKeyAndURL(out string uniqueID, out string product, out string serial, out bool noWaitB)
        {
            uniqueID = "";
            product = "";
            serial = "";
            noWaitB = false;
            if (!this.m_dataOK)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            for (int i = 0; i < 3; i++)
            {
                if (this.m_rawDataLen < (index + 2))
                {
                    return false;
                }
                int length = this.GetLength(index, 2);
                if (length <= 0)
                {
                    return false;
                }
                index += 2;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                byte[] bytes = new byte[length];
                for (int j = 0; j < length; j++)
                {
                    bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                switch (i)
                {
                    case 0:
                        uniqueID = System.Text.Encoding.ASCII.GetString(bytes);
                        break;

                    case 1:
                        product = System.Text.Encoding.ASCII.GetString(bytes);
                        break;

                    case 2:
                        serial = System.Text.Encoding.ASCII.GetString(bytes);
                        break;
                }
            }
            // The flag is a single digit character right after the third string.
            if (this.m_rawDataLen < (index + 1))
            {
                return false;
            }
            // Any digit is accepted; only 1 sets noWaitB.
            int noWait = this.GetLength(index, 1);
            if (noWait < 0)
            {
                return false;
            }
            if (noWait == 1)
            {
                noWaitB = true;
            }
            else
            {
                noWaitB = false;
            }
            return true;
        }

        /// <summary>
        /// Kind 0x72 request. The two increments reserve the flag digit and the terminator: strings
        /// of 8, 4 and 6 characters give 18 + 6 + 2 = 26 bytes, so the raw buffer must hold 36.
        /// </summary>
        public bool MakeDataRequestKeyAndURL(string uniqueID, string product, string serial, bool noWaitB)
        {
            string[] strArray = new string[] { uniqueID, product, serial };
            this.m_dataOK = false;
            int index;
            int length = 0;
            for (index = 0; index < 3; index++)
            {
                if (string.IsNullOrEmpty(strArray[index]))
                {
                    return false;
                }
                length += 2 + strArray[index].Length;
            }
            length++;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x72;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            for (index = 0; index < 3; index++)
            {
                length = strArray[index].Length;
                this.SetLength(this.m_rawDataLen, length, 2);
                this.m_rawDataLen += 2;
                length = this.SetString(this.m_rawDataLen, strArray[index]);
                this.m_rawDataLen += length;
            }
            // Written as a digit through SetLength, unlike the raw flag byte of the report
            // packets.
            int noWait = noWaitB ? 1 : 0;
            this.SetLength(this.m_rawDataLen, noWait, 1);
            this.m_rawDataLen++;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Builds a kind 0x73 reply with URL and key, each preceded by a three-digit length. The
        /// same kind and layout are read by GetDataUpdateKeyAndURL, GetDataProductVersion and the
        /// 0x73 branch of GetResponsePacket.
        /// </summary>
        public bool MakeDataUpdateKeyAndURL(string url, string key)
        {
            this.m_dataOK = false;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            int length = url.Length;
            length += 3;
            length += key.Length;
            length += 3;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x73;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            length = url.Length;
            this.SetLength(this.m_rawDataLen, length, 3);
            this.m_rawDataLen += 3;
            length = this.SetString(this.m_rawDataLen, url);
            this.m_rawDataLen += length;
            length = key.Length;
            this.SetLength(this.m_rawDataLen, length, 3);
            this.m_rawDataLen += 3;
            length = this.SetString(this.m_rawDataLen, key);
            this.m_rawDataLen += length;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Handles 0x73 (URL then key), 0x65 (an error code above 0) and 0x77 (a four-digit delay);
        /// in the last two cases url and key stay empty.
        /// </summary>
        public bool GetDataUpdateKeyAndURL(out string url, out string key, out int error, out int delayTime)
        {
            error = 0;
            url = "";
            key = "";
            delayTime = 0;
            if (!this.m_dataOK)
            {
                return false;
            }
            if (this.m_kind == 0x73)
            {
                int index = _HS_DAT_AREA_I;
                if (this.m_rawDataLen < (index + 3))
                {
                    return false;
                }
                int length = this.GetLength(index, 3);
                if (length <= 0)
                {
                    return false;
                }
                index += 3;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                byte[] bytes = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                url = System.Text.Encoding.ASCII.GetString(bytes);
                // The key's length digits start right after the URL's last character, where index
                // already points.
                if (this.m_rawDataLen < (index + 3))
                {
                    return false;
                }
                length = this.GetLength(index, 3);
                if (length <= 0)
                {
                    return false;
                }
                index += 3;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                bytes = new byte[length];
                for (int j = 0; j < length; j++)
                {
                    bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                key = System.Text.Encoding.ASCII.GetString(bytes);
                error = 0;
                return true;
            }
            // Same error handling as in GetDataUpdateURL.
            if (this.m_kind == 0x65)
            {
                if (this.m_rawDataLen < (_HS_DAT_AREA_I + 3))
                {
                    return false;
                }
                int errorCode = this.GetLength(_HS_DAT_AREA_I, 3);
                if (errorCode <= 0)
                {
                    return false;
                }
                url = "";
                key = "";
                error = errorCode;
                return true;
            }
            if (this.m_kind != 0x77)
            {
                return false;
            }
            if (this.m_rawDataLen < (_HS_DAT_AREA_I + 4))
            {
                return false;
            }
            // A delay of 0 is accepted; only a payload too short for four digits fails.
            int delay = this.GetLength(_HS_DAT_AREA_I, 4);
            if (delay < 0)
            {
                return false;
            }
            url = "";
            key = "";
            delayTime = delay;
            return true;
        }

        /// <summary>
        /// Same layout as MakeDataRequestKeyAndURL but with kind 0x76; only the kind byte lets a
        /// receiver tell the two apart.
        /// </summary>
        public bool MakeDataRequestProductVersion(string uniqueID, string product, string serial, bool noWaitB)
        {
            string[] strArray = new string[] { uniqueID, product, serial };
            this.m_dataOK = false;
            int index;
            int length = 0;
            for (index = 0; index < 3; index++)
            {
                if (string.IsNullOrEmpty(strArray[index]))
                {
                    return false;
                }
                length += 2 + strArray[index].Length;
            }
            length++;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x76;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            for (index = 0; index < 3; index++)
            {
                length = strArray[index].Length;
                this.SetLength(this.m_rawDataLen, length, 2);
                this.m_rawDataLen += 2;
                length = this.SetString(this.m_rawDataLen, strArray[index]);
                this.m_rawDataLen += length;
            }
            int noWait = noWaitB ? 1 : 0;
            this.SetLength(this.m_rawDataLen, noWait, 1);
            this.m_rawDataLen++;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Reads a 0x73 reply as two strings with three-digit lengths, the same bytes
        /// GetDataUpdateKeyAndURL would parse, here named major and minor version. 0x65 and 0x77
        /// are handled as in that method.
        /// </summary>
        public bool GetDataProductVersion(out string ver_major, out string ver_minor, out int error, out int delayTime)
        {
            error = 0;
            ver_major = "";
            ver_minor = "";
            delayTime = 0;
            if (!this.m_dataOK)
            {
                return false;
            }
            if (this.m_kind == 0x73)
            {
                int index = _HS_DAT_AREA_I;
                if (this.m_rawDataLen < (index + 3))
                {
                    return false;
                }
                int length = this.GetLength(index, 3);
                if (length <= 0)
                {
                    return false;
                }
                index += 3;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                byte[] bytes = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                ver_major = System.Text.Encoding.ASCII.GetString(bytes);
                if (this.m_rawDataLen < (index + 3))
                {
                    return false;
                }
                length = this.GetLength(index, 3);
                if (length <= 0)
                {
                    return false;
                }
                index += 3;
                if (this.m_rawDataLen < (index + length))
                {
                    return false;
                }
                bytes = new byte[length];
                for (int j = 0; j < length; j++)
                {
                    bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                    index++;
                }
                ver_minor = System.Text.Encoding.ASCII.GetString(bytes);
                error = 0;
                return true;
            }
            if (this.m_kind == 0x65)
            {
                if (this.m_rawDataLen < (_HS_DAT_AREA_I + 3))
                {
                    return false;
                }
                int errorCode = this.GetLength(_HS_DAT_AREA_I, 3);
                if (errorCode <= 0)
                {
                    return false;
                }
                ver_major = "";
                ver_minor = "";
                error = errorCode;
                return true;
            }
            if (this.m_kind != 0x77)
            {
                return false;
            }
            if (this.m_rawDataLen < (_HS_DAT_AREA_I + 4))
            {
                return false;
            }
            int delay = this.GetLength(_HS_DAT_AREA_I, 4);
            if (delay < 0)
            {
                return false;
            }
            ver_major = "";
            ver_minor = "";
            delayTime = delay;
            return true;
        }

        /// <summary>
        /// Wraps BuildRequestPacket with three fields and one flag under command 'U' and kind 'i'.
        /// </summary>
        public bool MakeDataRequestURL_Key_Version(string uniqueID, string product, string serial, bool noWaitB)
        {
            string[] fields = new string[] { uniqueID, product, serial };
            bool[] flags = new bool[] { noWaitB };
            return this.BuildRequestPacket('U', 'i', fields, flags);
        }

        /// <summary>
        /// Expects four fields and no flags. GetResponsePacket pads fields with empty strings on
        /// error and delay replies, so indexes 0 to 3 are in range whenever it returns true; error
        /// and delayTime tell those cases apart.
        /// </summary>
        public bool GetDataURL_Key_Version(out string url, out string encodeKey, out string ver_major, out string ver_minor, out int error, out int delayTime)
        {
            string[] fields = new string[0];
            bool[] flags = new bool[0];
            bool responsePacket = this.GetResponsePacket(4, out fields, 0, out flags, out error, out delayTime);
            if (!responsePacket)
            {
                url = "";
                encodeKey = "";
                ver_major = "";
                ver_minor = "";
                return false;
            }
            url = fields[0];
            encodeKey = fields[1];
            ver_major = fields[2];
            ver_minor = fields[3];
            return responsePacket;
        }

        /// <summary>
        /// Status and time are sent as decimal text, so -1 becomes the two-character field "-1".
        /// </summary>
        public bool MakeDataRequestURL_Key_Version_Auth(string uniqueID, string product, string serial, int auth_status, int last_checked, bool noWaitB)
        {
            string[] fields = new string[] { uniqueID, product, serial, Convert.ToString(auth_status), Convert.ToString(last_checked) };
            bool[] flags = new bool[] { noWaitB };
            return this.BuildRequestPacket('U', 'a', fields, flags);
        }

        /// <summary>
        /// Expects five fields. An empty fifth field, as on error and delay replies, gives
        /// auth_resp 0; otherwise Convert.ToInt32 parses it and throws FormatException on text that
        /// is not a number.
        /// </summary>
        public bool GetDataURL_Key_Version_Auth(out string url, out string encodeKey, out string ver_major, out string ver_minor, out int auth_resp, out int error, out int delayTime)
        {
            string[] fields = new string[0];
            bool[] flags = new bool[0];
            bool responsePacket = this.GetResponsePacket(5, out fields, 0, out flags, out error, out delayTime);
            if (!responsePacket)
            {
                Console.WriteLine("error: fields.Length={0}, flags.Length={1}, error={2}", fields.Length, flags.Length, error);
                url = "";
                encodeKey = "";
                ver_minor = "";
                ver_major = "";
                auth_resp = 0;
                return false;
            }
            url = fields[0];
            encodeKey = fields[1];
            ver_major = fields[2];
            ver_minor = fields[3];
            auth_resp = fields[4].Length == 0 ? 0 : Convert.ToInt32(fields[4]);
            return responsePacket;
        }

        /// <summary>
        /// Wraps BuildRequestPacket with four fields and one flag under kind 'f'.
        /// </summary>
        public bool MakeDataRequestURLKeyFF(string uniqueID, string product, string serial, string lastError, bool noWaitB)
        {
            string[] fields = new string[] { uniqueID, product, serial, lastError };
            bool[] flags = new bool[] { noWaitB };
            return this.BuildRequestPacket('U', 'f', fields, flags);
        }

        /// <summary>
        /// Expects two fields and one flag. Error and delay replies leave flags empty, so the
        /// length test keeps forceUpdate false there instead of indexing past the end.
        /// </summary>
        public bool GetDataUpdateURLKeyFF(out string url, out string encodeKey, out bool forceUpdate, out int error, out int delayTime)
        {
            string[] fields = new string[0];
            bool[] flags = new bool[0];
            bool responsePacket = this.GetResponsePacket(2, out fields, 1, out flags, out error, out delayTime);
            if (!responsePacket)
            {
                Console.WriteLine("error: fields.Length={0}, flags.Length={1}, error={2}", fields.Length, flags.Length, error);
                url = "";
                encodeKey = "";
                forceUpdate = false;
                return false;
            }
            url = fields[0];
            encodeKey = fields[1];
            forceUpdate = flags.Length > 0 && flags[0];
            return responsePacket;
        }

        /// <summary>
        /// Kind 0x70 report: two strings with two-digit lengths, then one flag byte. The flag goes
        /// through SetByteData, so it is the raw value 0 or 1 scrambled, not a digit character, and
        /// GetDataReportPatchStatus compares the unscrambled byte with 1 to match. Strings are not
        /// checked for null or empty here.
        /// </summary>
        public bool MakeDataReportPatchStatus(string uniqueID, string curPatch, bool flag)
        {
            this.m_dataOK = false;
            int length = uniqueID.Length + curPatch.Length;
            // The 4 covers the two length fields; the two increments cover the flag byte and the
            // terminator.
            length += 4;
            length++;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x70;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            // SetStringLength returns the length width plus the character count, so m_rawDataLen
            // moves past both.
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, uniqueID, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, curPatch, 2);
            // Only the first element is sent because SetByteData is asked for one byte.
            byte[] dat = new byte[2];
            if (flag)
            {
                dat[0] = 1;
            }
            else
            {
                dat[0] = 0;
            }
            // Adds 1, the number of bytes SetByteData wrote.
            this.m_rawDataLen += this.SetByteData(this.m_rawDataLen, dat, 1);
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Reads two two-digit-length strings and a flag byte, the layout MakeDataReportPatchStatus
        /// writes; m_kind is not checked.
        /// </summary>
        public bool GetDataReportPatchStatus(out string uniqueID, out string curPatch, out bool flag)
        {
            flag = false;
            uniqueID = "";
            curPatch = "";
            if (!this.m_dataOK)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            int length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            uniqueID = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            bytes = new byte[length];
            for (int j = 0; j < length; j++)
            {
                bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            curPatch = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 1))
            {
                return false;
            }
            // The flag is a raw byte, not a digit, so it is compared after AnalData without the
            // modulo-10 step GetLength applies.
            if (this.AnalData(index, this.m_rawBuf[index]) == 1)
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            return true;
        }

        /// <summary>
        /// Kind 100 report with three strings and a raw flag byte; the 6 covers three two-digit
        /// lengths and the increments cover the flag and the terminator.
        /// </summary>
        public bool MakeDataReportDownloadStatus(string uniqueID, string curPatch, string newPatch, bool flag)
        {
            this.m_dataOK = false;
            int length = (uniqueID.Length + curPatch.Length) + newPatch.Length;
            length += 6;
            length++;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 100;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, uniqueID, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, curPatch, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, newPatch, 2);
            byte[] dat = new byte[2];
            if (flag)
            {
                dat[0] = 1;
            }
            else
            {
                dat[0] = 0;
            }
            this.m_rawDataLen += this.SetByteData(this.m_rawDataLen, dat, 1);
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Reads three two-digit-length strings and a raw flag byte without checking m_kind, so it
        /// reads update-status reports as well.
        /// </summary>
        public bool GetDataReportDownloadStatus(out string uniqueID, out string curPatch, out string newPatch, out bool flag)
        {
            flag = false;
            uniqueID = "";
            curPatch = "";
            newPatch = "";
            if (!this.m_dataOK)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            int length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            uniqueID = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            bytes = new byte[length];
            for (int j = 0; j < length; j++)
            {
                bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            curPatch = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            bytes = new byte[length];
            for (int k = 0; k < length; k++)
            {
                bytes[k] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            newPatch = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 1))
            {
                return false;
            }
            if (this.AnalData(index, this.m_rawBuf[index]) == 1)
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            return true;
        }

        /// <summary>
        /// Kind 0x75 report with the same layout as MakeDataReportDownloadStatus; only the kind
        /// byte differs.
        /// </summary>
        public bool MakeDataReportUpdateStatus(string uniqueID, string curPatch, string newPatch, bool flag)
        {
            this.m_dataOK = false;
            int length = (uniqueID.Length + curPatch.Length) + newPatch.Length;
            length += 6;
            length++;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x75;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, uniqueID, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, curPatch, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, newPatch, 2);
            byte[] dat = new byte[2];
            if (flag)
            {
                dat[0] = 1;
            }
            else
            {
                dat[0] = 0;
            }
            this.m_rawDataLen += this.SetByteData(this.m_rawDataLen, dat, 1);
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Kind 0x6c report with three two-digit-length strings and no flag byte.
        /// </summary>
        public bool MakeDataReportNetfficeLoginStatus(string uniqueID, string serial, string netfficeID)
        {
            this.m_dataOK = false;
            int length = (uniqueID.Length + serial.Length) + netfficeID.Length;
            length += 6;
            length++;
            length++;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x6c;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, uniqueID, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, serial, 2);
            this.m_rawDataLen += this.SetStringLength(this.m_rawDataLen, netfficeID, 2);
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Same layout reader as GetDataReportDownloadStatus; neither checks m_kind, so each reads
        /// the other's packets.
        /// </summary>
        public bool GetDataReportUpdateStatus(out string uniqueID, out string curPatch, out string newPatch, out bool flag)
        {
            flag = false;
            uniqueID = "";
            curPatch = "";
            newPatch = "";
            if (!this.m_dataOK)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            int length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[i] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            uniqueID = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            bytes = new byte[length];
            for (int j = 0; j < length; j++)
            {
                bytes[j] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            curPatch = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 2))
            {
                return false;
            }
            length = this.GetLength(index, 2);
            if (length <= 0)
            {
                return false;
            }
            index += 2;
            if (this.m_rawDataLen < (index + length))
            {
                return false;
            }
            bytes = new byte[length];
            for (int k = 0; k < length; k++)
            {
                bytes[k] = (byte)this.AnalData(index, this.m_rawBuf[index]);
                index++;
            }
            newPatch = System.Text.Encoding.ASCII.GetString(bytes);
            if (this.m_rawDataLen < (index + 1))
            {
                return false;
            }
            if (this.AnalData(index, this.m_rawBuf[index]) == 1)
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            return true;
        }

        /// <summary>
        /// An echo reply is the same kind 0x65 packet as an update error.
        /// </summary>
        public bool MakeDataEcho(int error)
        {
            return this.MakeDataUpdateError(error);
        }

        /// <summary>
        /// Unlike the other readers it checks neither m_dataOK nor that the code is above 0, so an
        /// echo of 0 reads back as 0. error stays -1 when the kind is not 0x65 or the payload is
        /// too short.
        /// </summary>
        public bool GetDataEcho(out int error)
        {
            error = -1;
            if (this.m_kind != 0x65)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            if (this.m_rawDataLen < (index + 3))
            {
                return false;
            }
            error = this.GetLength(index, 3);
            return true;
        }

        /// <summary>
        /// Kind 0x77 reply with the delay as four digits, so values above 9999 keep only their last
        /// four digits.
        /// </summary>
        public bool MakeDataUpdateDelay(int delay)
        {
            this.m_dataOK = false;
            int length = 4;
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, _HS_DAT_AREA_I + length))
            {
                return false;
            }
            this.SetCode();
            this.m_command = _HS_PK00_COMMAND_URL;
            this.m_kind = 0x77;
            this.SetCommands(this.m_command, this.m_kind);
            this.m_rawDataLen = _HS_DAT_AREA_I;
            this.SetLength(this.m_rawDataLen, delay, 4);
            this.m_rawDataLen += 4;
            this.SetEnding();
            if (!this.MakeCommBuf())
            {
                return false;
            }
            this.m_dataOK = true;
            return true;
        }

        public bool GetDataUpdateDelay(out int delay)
        {
            delay = 0;
            if (!this.m_dataOK)
            {
                return false;
            }
            if (this.m_kind != 0x77)
            {
                return false;
            }
            int index = _HS_DAT_AREA_I;
            if (this.m_rawDataLen < (index + 4))
            {
                return false;
            }
            int value = this.GetLength(index, 4);
            if (value < 0)
            {
                return false;
            }
            delay = value;
            return true;
        }

        /// <summary>
        /// Grows the chosen buffer when it is smaller than newSize, adding newSize rounded up to a
        /// multiple of 128: a 256-byte CommBuf asked for 300 grows to 256 + 128 * 3 = 640.
        /// Array.Resize keeps the content but in a new array. Returns false for an unknown selector
        /// or if resizing throws; a size at or below the current one changes nothing and returns
        /// true.
        /// </summary>
        private bool CheckBufferSize(int kind, int newSize)
        {
            bool flag = true;
            try
            {
                int size;
                if (kind == _HS_PK00_BUF_COMM)
                {
                    if (this.m_commBufSize < newSize)
                    {
                        size = this.m_commBufSize + (0x80 * ((0x7f + newSize) / 0x80));
                        Array.Resize<byte>(ref this.CommBuf, size);
                        this.m_commBufSize = size;
                    }
                    return flag;
                }
                if (kind == _HS_PK00_BUF_RAW)
                {
                    if (this.m_rawBufSize < newSize)
                    {
                        size = this.m_rawBufSize + (0x80 * ((0x7f + newSize) / 0x80));
                        Array.Resize<byte>(ref this.m_rawBuf, size);
                        this.m_rawBufSize = size;
                    }
                    return flag;
                }
                flag = false;
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Number of header bytes a receiver must read before AnalLeadingBytes can tell how many
        /// more follow.
        /// </summary>
        public int LeadingBytesLength()
        {
            return 8;
        }

        /// <summary>
        /// First step of a receive, needing at least 8 bytes recorded in m_commDataLen. It reads
        /// the four-digit body length, the code and the three keys from the header, taking each
        /// digit character modulo 10 as MakeNumChar made it. Keys are raw bytes when code modulo 5
        /// is 0 or 3 and digit characters otherwise, as SetCode stores them. Returns the number of
        /// wire bytes after the header, or -1 if the header is incomplete.
        /// </summary>
        public int AnalLeadingBytes()
        {
            if (this.m_commDataLen < 8)
            {
                return -1;
            }
            int index = 0;
            int length = 0;
            for (index = 0; index < 4; index++)
            {
                // Header bytes with values 50, 43, 69 and 117 read as digits 0, 3, 9 and 7, giving
                // a length of 397.
                int digit = this.AnalNumChar(this.CommBuf[index]);
                length = (length * 10) + digit;
            }
            this.m_length = length;
            this.m_code = this.AnalNumChar(this.CommBuf[_HS_CLS_AREA_I]);
            // Cases 1, 2 and 4 read the same way; only 0 and 3 take the stored byte itself as the
            // key.
            switch ((this.m_code % 5))
            {
                case 0:
                    for (index = 0; index < 3; index++)
                    {
                        this.m_cd[index] = this.CommBuf[_HS_CD1_AREA_I + index];
                    }
                    break;

                case 1:
                    for (index = 0; index < 3; index++)
                    {
                        this.m_cd[index] = this.AnalNumChar(this.CommBuf[_HS_CD1_AREA_I + index]);
                    }
                    break;

                case 2:
                    for (index = 0; index < 3; index++)
                    {
                        this.m_cd[index] = this.AnalNumChar(this.CommBuf[_HS_CD1_AREA_I + index]);
                    }
                    break;

                case 3:
                    for (index = 0; index < 3; index++)
                    {
                        this.m_cd[index] = this.CommBuf[_HS_CD1_AREA_I + index];
                    }
                    break;

                case 4:
                default:
                    for (index = 0; index < 3; index++)
                    {
                        this.m_cd[index] = this.AnalNumChar(this.CommBuf[_HS_CD1_AREA_I + index]);
                    }
                    break;
            }
            return this.m_length;
        }

        /// <summary>
        /// Second step of a receive, after AnalLeadingBytes has set m_length, code and keys and
        /// SetDataLength has recorded the bytes read. It copies the header, unescapes every later
        /// wire byte into m_rawBuf, terminates it and unscrambles the command and kind. Each raw
        /// byte comes from one or two wire bytes, so m_commDataLen + 1 raw bytes are enough.
        /// </summary>
        public bool AnalCommBuf()
        {
            if (this.m_commDataLen < (8 + this.m_length))
            {
                return false;
            }
            // The + 1 leaves room for the zero terminator written after the loop.
            if (!this.CheckBufferSize(_HS_PK00_BUF_RAW, this.m_commDataLen + 1))
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                // Header bytes are never escaped or scrambled, so they are copied as they are.
                this.m_rawBuf[i] = this.CommBuf[i];
            }
            this.m_rawDataLen = 8;
            for (int j = 8; j < this.m_commDataLen; )
            {
                byte buf;
                // A second byte is passed even for a single-byte item; AnalCommData ignores it
                // then, and count moves the cursor by 1 or 2.
                int count = this.AnalCommData(this.CommBuf[j], this.CommBuf[j + 1], out buf);
                j += count;
                this.m_rawBuf[this.m_rawDataLen] = buf;
                this.m_rawDataLen++;
            }
            this.m_rawBuf[this.m_rawDataLen] = 0;
            // Command and kind are kept unscrambled so the Get methods can branch on them; payload
            // bytes stay scrambled until read.
            this.m_command = this.AnalData(_HS_COM_AREA_I, this.m_rawBuf[_HS_COM_AREA_I]);
            this.m_kind = this.AnalData(_HS_SUB_AREA_I, this.m_rawBuf[_HS_SUB_AREA_I]);
            this.m_dataOK = true;
            return true;
        }

        /// <summary>
        /// Writes len as width decimal digits at the start of m_rawBuf, most significant first,
        /// each as a random character from MakeNumChar; MakeData does not scramble these header
        /// digits. Only the lowest width digits survive: 12345 with width 4 is written as 2, 3, 4,
        /// 5.
        /// </summary>
        private bool SetTotal(int len, int width)
        {
            if ((width <= 0) || (width > this.m_rawBufSize))
            {
                return false;
            }
            int index = width - 1;
            for (int i = 0; i < width; i++)
            {
                int data = len % 10;
                this.m_rawBuf[index] = (byte)this.MakeNumChar(data);
                len /= 10;
                index--;
            }
            return true;
        }

        /// <summary>
        /// Reads width header digits from the start of m_rawBuf, each modulo 10; returns -1 when
        /// width exceeds the decoded data.
        /// </summary>
        private int GetTotal(int width)
        {
            if (width > this.m_rawDataLen)
            {
                return -1;
            }
            int total = 0;
            for (int i = 0; i < width; i++)
            {
                int digit = this.AnalNumChar(this.m_rawBuf[i]);
                total = (total * 10) + digit;
            }
            return total;
        }

        /// <summary>
        /// Writes len as width decimal digits ending at idx + width - 1, each digit turned into a
        /// random character with that remainder and then scrambled for its own offset. Higher
        /// digits are dropped, so 1234 with width 3 becomes 2, 3, 4. Callers ignore the false
        /// result for a field past the buffer end because they size the buffer first.
        /// </summary>
        private bool SetLength(int idx, int len, int width)
        {
            if ((width <= 0) || ((idx + width) > this.m_rawBufSize))
            {
                return false;
            }
            // Filled from the last digit backwards, so the field's first byte holds the most
            // significant digit.
            int index = (idx + width) - 1;
            for (int i = 0; i < width; i++)
            {
                int digit = len % 10;
                int data = this.MakeNumChar(digit);
                this.m_rawBuf[index] = (byte)this.MakeData(index, (byte)data);
                len /= 10;
                index--;
            }
            return true;
        }

        /// <summary>
        /// Inverse of SetLength: unscrambles each byte for its offset and keeps the value modulo
        /// 10. Returns -1 when the field would run past m_rawDataLen, which is why callers treat a
        /// negative result as failure.
        /// </summary>
        private int GetLength(int idx, int width)
        {
            if ((width <= 0) || ((idx + width) > this.m_rawDataLen))
            {
                return -1;
            }
            int value = 0;
            for (int i = 0; i < width; i++)
            {
                int ch = this.AnalData(idx + i, this.m_rawBuf[idx + i]);
                int digit = this.AnalNumChar(ch);
                value = (value * 10) + digit;
            }
            return value;
        }

        /// <summary>
        /// Scrambles the low byte of each character into m_rawBuf from idx on and returns the count
        /// written; characters above 0xFF lose their high byte. There is no bounds check, so the
        /// buffer must already be large enough.
        /// </summary>
        private int SetString(int idx, string str)
        {
            int length = str.Length;
            for (int i = 0; i < length; i++)
            {
                byte ch = (byte)str[i];
                this.m_rawBuf[idx] = (byte)this.MakeData(idx, ch);
                idx++;
            }
            return length;
        }

        private int SetStringLength(int idx, string str, int lenSize)
        {
            int len = str.Length;
            // SetLength scrambles the length digits at idx; the characters follow at idx +
            // lenSize.
            this.SetLength(idx, len, lenSize);
            idx += lenSize;
            for (int i = 0; i < len; i++)
            {
                byte ch = (byte)str[i];
                this.m_rawBuf[idx] = (byte)this.MakeData(idx, ch);
                idx++;
            }
            return len + lenSize;
        }

        /// <summary>
        /// Scrambles the first len bytes of dat into m_rawBuf from idx on and returns len.
        /// </summary>
        private int SetByteData(int idx, byte[] dat, int len)
        {
            int count = 0;
            while (count < len)
            {
                byte ch = dat[count];
                this.m_rawBuf[idx] = (byte)this.MakeData(idx, ch);
                idx++;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Starts every build: draws a code 0 to 9, stores it as a digit character at byte 4, and
        /// draws three keys whose form depends on code modulo 5. For 0 and 3 each key is a byte
        /// stored as itself; for 1 and 2 it is a digit 0 to 7; for 4 it is a digit 4 to 8.
        /// AnalLeadingBytes reads the same keys back from bytes 5 to 7.
        /// </summary>
        private void SetCode()
        {
            int index;
            this.m_code = this.Selector(10);
            this.m_rawBuf[_HS_CLS_AREA_I] = (byte)this.MakeNumChar(this.m_code);
            switch ((this.m_code % 5))
            {
                case 0:
                    for (index = 0; index < 3; index++)
                    {
                        int num3 = this.Selector(0xbc);
                        // Draws 0 to 93 map to 0x21 to 0x7E and draws 94 to 187 to 0xA1 to 0xFE,
                        // skipping 0x7F to 0xA0.
                        int num5 = (num3 < 0x5e) ? (0x21 + num3) : (0xa1 + (num3 - 0x5e));
                        this.m_cd[index] = num5;
                        this.m_rawBuf[_HS_CD1_AREA_I + index] = (byte)num5;
                    }
                    return;

                case 1:
                    for (index = 0; index < 3; index++)
                    {
                        // Digits 0 to 7 are enough because codes 1, 2, 6 and 7 use the key modulo
                        // 8.
                        this.m_cd[index] = this.Selector(8);
                        this.m_rawBuf[_HS_CD1_AREA_I + index] = (byte)this.MakeNumChar(this.m_cd[index]);
                    }
                    return;

                case 2:
                    for (index = 0; index < 3; index++)
                    {
                        this.m_cd[index] = this.Selector(8);
                        this.m_rawBuf[_HS_CD1_AREA_I + index] = (byte)this.MakeNumChar(this.m_cd[index]);
                    }
                    return;

                case 3:
                    for (index = 0; index < 3; index++)
                    {
                        // This local shadows the offset constant of the same name only inside the
                        // loop.
                        int _HS_DAT_AREA_I = this.Selector(0xbc);
                        int num8 = (_HS_DAT_AREA_I < 0x5e) ? (0x21 + _HS_DAT_AREA_I) : (0xa1 + (_HS_DAT_AREA_I - 0x5e));
                        this.m_cd[index] = num8;
                        this.m_rawBuf[_HS_CD1_AREA_I + index] = (byte)num8;
                    }
                    return;

                case 4:
                {
                    // Keys fall in 4 to 8, 5 to 8 and 4 to 8, so each can serve as a bit count for
                    // MakeOrder.
                    int num9 = this.Selector(5) + 4;
                    int num10 = this.Selector(4) + 5;
                    int num11 = this.Selector(5) + 4;
                    // For code 9 the second and third keys are stored shifted by the first, modulo
                    // 10, and MakeData and AnalData recombine them; draws 5, 7 and 6 are stored as
                    // 5, 2 and 1.
                    if (this.m_code == 9)
                    {
                        num10 = (num10 + (10 - num9)) % 10;
                        num11 = (num11 + num9) % 10;
                    }
                    this.m_cd[0] = num9;
                    this.m_cd[1] = num10;
                    this.m_cd[2] = num11;
                    for (index = 0; index < 3; index++)
                    {
                        this.m_rawBuf[_HS_CD1_AREA_I + index] = (byte)this.MakeNumChar(this.m_cd[index]);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Stores command and kind scrambled at offsets 8 and 9, key positions 0 and 1, so SetCode
        /// must have run first.
        /// </summary>
        private void SetCommands(int cmd, int kind)
        {
            this.m_rawBuf[_HS_COM_AREA_I] = (byte)this.MakeData(_HS_COM_AREA_I, (byte)cmd);
            this.m_rawBuf[_HS_SUB_AREA_I] = (byte)this.MakeData(_HS_SUB_AREA_I, (byte)kind);
        }

        /// <summary>
        /// Zero byte after the payload; m_rawDataLen is not advanced past it.
        /// </summary>
        private void SetEnding()
        {
            this.m_rawBuf[this.m_rawDataLen] = 0;
        }

        /// <summary>
        /// Scrambles one byte by its offset: (idx - 8) modulo 3 picks a key position. Codes 0 and 5
        /// XOR, 1 and 6 rotate right, 2 and 7 rotate left, 3 and 8 add, XOR or subtract by
        /// position, and 4 and 9 reverse a run of bits. AnalData applies the inverse of each.
        /// </summary>
        private int MakeData(int idx, byte data)
        {
            idx -= _HS_DEC_AREA_I;
            int num = idx % 3;
            int num2 = this.m_cd[num];
            if (this.m_code >= 5)
            {
                if (num == 1)
                {
                    // For codes 5 to 9, position 1 uses the sum of the first two keys and position
                    // 2 the first key minus the third, offset by 256 to stay non-negative, both
                    // modulo 256.
                    num2 = this.m_cd[0] + this.m_cd[1];
                }
                else if (num == 2)
                {
                    num2 = this.m_cd[0] + (0x100 - this.m_cd[2]);
                }
            }
            num2 %= 0x100;
            int num3 = data & 0xff;
            switch (this.m_code)
            {
                case 0:
                    // XOR with a raw key byte: 0x41 with key 0x5A gives 0x1B, which MakeCommBuf
                    // then escapes because it is below 0x21.
                    num3 ^= num2;
                    break;

                case 1:
                    num2 %= 8;
                    // Rotate right by key modulo 8: with key 3, 0x41 becomes 0x4100 >> 3 = 0x820,
                    // and joining its low byte 0x20 with the high part 0x08 gives 0x28.
                    num3 = (num3 << 8) >> num2;
                    num3 = (num3 & 0xff) | (num3 >> 8);
                    break;

                case 2:
                    num2 %= 8;
                    // Rotate left by key modulo 8, folding the bits pushed above bit 7 back into
                    // the low end.
                    num3 <<= num2;
                    num3 = (num3 & 0xff) | (num3 >> 8);
                    break;

                case 3:
                    if (num == 0)
                    {
                        // The sum may pass 255; the final mask keeps the low byte.
                        num3 += num2;
                    }
                    else if (num == 1)
                    {
                        num3 ^= num2;
                    }
                    else
                    {
                        num3 = (num3 + (0x100 - num2)) % 0x100;
                    }
                    break;

                case 4:
                {
                    if (num == 0)
                    {
                        // Position 0 reverses the highest key bits, position 1 a centred run of
                        // key bits and position 2 the lowest key bits; with key 8 each reverses
                        // the whole byte.
                        num3 = this.MakeOrder(num3, 1, 0, num2);
                    }
                    else if (num == 1)
                    {
                        num3 = this.MakeOrder(num3, 1, (8 - num2) / 2, num2);
                    }
                    else
                    {
                        num3 = this.MakeOrder(num3, 0, 0, num2);
                    }
                    break;
                }
                case 5:
                    num3 ^= num2;
                    break;

                case 6:
                    num2 %= 8;
                    num3 = (num3 << 8) >> num2;
                    num3 = (num3 & 0xff) | (num3 >> 8);
                    break;

                case 7:
                    num2 %= 8;
                    num3 <<= num2;
                    num3 = (num3 & 0xff) | (num3 >> 8);
                    break;

                case 8:
                    if (num == 0)
                    {
                        num3 += num2;
                    }
                    else if (num == 1)
                    {
                        num3 ^= num2;
                    }
                    else
                    {
                        num3 = (num3 + (0x100 - num2)) % 0x100;
                    }
                    break;

                case 9:
                {
                    // Code 9 recomputes keys modulo 10 from the stored ones: with stored keys 5, 2
                    // and 1, positions 0 and 1 both get (5 + 2) % 10 = 7 and position 2 gets (5 +
                    // 10 - 1) % 10 = 4.
                    if (num == 0)
                    {
                        num2 = this.m_cd[0] + this.m_cd[1];
                    }
                    else if (num == 2)
                    {
                        num2 = this.m_cd[0] + (10 - this.m_cd[2]);
                    }
                    num2 %= 10;
                    if (num == 0)
                    {
                        num3 = this.MakeOrder(num3, 1, 0, num2);
                    }
                    else if (num == 1)
                    {
                        num3 = this.MakeOrder(num3, 1, (8 - num2) / 2, num2);
                    }
                    else
                    {
                        num3 = this.MakeOrder(num3, 0, 0, num2);
                    }
                    break;
                }
            }
            return (num3 & 0xff);
        }

        /// <summary>
        /// Undoes MakeData for a byte at the same offset: XOR is repeated, the rotations swap
        /// direction, add and subtract swap between positions 0 and 2, and the bit reversals are
        /// their own inverses. It needs the code and keys from SetCode or AnalLeadingBytes.
        /// </summary>
        private int AnalData(int idx, byte ch)
        {
            int num = 0;
            idx -= _HS_DEC_AREA_I;
            int num2 = idx % 3;
            int num3 = this.m_cd[num2];
            if (this.m_code >= 5)
            {
                if (num2 == 1)
                {
                    num3 = this.m_cd[0] + this.m_cd[1];
                }
                else if (num2 == 2)
                {
                    num3 = this.m_cd[0] + (0x100 - this.m_cd[2]);
                }
            }
            num3 %= 0x100;
            num = ch & 0xff;
            switch (this.m_code)
            {
                case 0:
                    num ^= num3;
                    break;

                case 1:
                    // Rotate left by key modulo 8: 0x28 with key 3 gives 0x140, whose low byte
                    // 0x40 joined with 0x01 restores 0x41.
                    num3 %= 8;
                    num <<= num3;
                    num = (num & 0xff) | (num >> 8);
                    break;

                case 2:
                    num3 %= 8;
                    num = (num << 8) >> num3;
                    num = (num & 0xff) | (num >> 8);
                    break;

                case 3:
                    // Position 2 was scrambled by subtracting, so adding restores it; the final
                    // mask drops any carry.
                    if (num2 == 2)
                    {
                        num += num3;
                    }
                    else if (num2 == 1)
                    {
                        num ^= num3;
                    }
                    else
                    {
                        // Position 0 was scrambled by adding, so the key is subtracted modulo 256.
                        num = (num + (0x100 - num3)) % 0x100;
                    }
                    break;

                case 4:
                {
                    if (num2 == 0)
                    {
                        num = this.MakeOrder(num, 1, 0, num3);
                    }
                    else if (num2 == 1)
                    {
                        num = this.MakeOrder(num, 1, (8 - num3) / 2, num3);
                    }
                    else
                    {
                        num = this.MakeOrder(num, 0, 0, num3);
                    }
                    break;
                }
                case 5:
                    num ^= num3;
                    break;

                case 6:
                    num3 %= 8;
                    num <<= num3;
                    num = (num & 0xff) | (num >> 8);
                    break;

                case 7:
                    num3 %= 8;
                    num = (num << 8) >> num3;
                    num = (num & 0xff) | (num >> 8);
                    break;

                case 8:
                    if (num2 == 2)
                    {
                        num += num3;
                    }
                    else if (num2 == 1)
                    {
                        num ^= num3;
                    }
                    else
                    {
                        num = (num + (0x100 - num3)) % 0x100;
                    }
                    break;

                case 9:
                {
                    if (num2 == 0)
                    {
                        num3 = this.m_cd[0] + this.m_cd[1];
                    }
                    else if (num2 == 2)
                    {
                        num3 = this.m_cd[0] + (10 - this.m_cd[2]);
                    }
                    num3 %= 10;
                    if (num2 == 0)
                    {
                        num = this.MakeOrder(num, 1, 0, num3);
                    }
                    else if (num2 == 1)
                    {
                        num = this.MakeOrder(num, 1, (8 - num3) / 2, num3);
                    }
                    else
                    {
                        num = this.MakeOrder(num, 0, 0, num3);
                    }
                    break;
                }
            }
            num &= 0xff;
            return num;
        }

        /// <summary>
        /// Last step of every build: copies the header, escapes each body byte from offset 8 into
        /// one or two wire bytes, then writes the body's wire length as four digits into m_rawBuf
        /// and copies them over bytes 0 to 3. The length is known only after escaping, which is why
        /// the first four bytes are copied twice. The capacity check allows for every body byte
        /// doubling, plus the terminator.
        /// </summary>
        private bool MakeCommBuf()
        {
            if (!this.CheckBufferSize(_HS_PK00_BUF_COMM, (this.m_rawDataLen * 2) + 1))
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                this.CommBuf[i] = this.m_rawBuf[i];
            }
            this.m_commDataLen = 8;
            // The loop stops before m_rawDataLen, so the zero terminator in m_rawBuf is not sent.
            for (int j = 8; j < this.m_rawDataLen; j++)
            {
                byte ch;
                byte ch2;
                int count = this.MakeCommData(this.m_rawBuf[j], out ch, out ch2);
                if (count == 1)
                {
                    this.CommBuf[this.m_commDataLen++] = ch;
                    continue;
                }
                if (count == 2)
                {
                    this.CommBuf[this.m_commDataLen++] = ch;
                    this.CommBuf[this.m_commDataLen++] = ch2;
                }
            }
            // Lengths above 9999 keep only their lowest four digits.
            this.m_length = this.m_commDataLen - 8;
            this.SetTotal(this.m_length, 4);
            for (int k = 0; k < 4; k++)
            {
                this.CommBuf[k] = this.m_rawBuf[k];
            }
            // Terminator after the wire data, not counted in m_commDataLen.
            this.CommBuf[this.m_commDataLen] = 0;
            return true;
        }

        private int Selector(int count)
        {
            // The upper bound is exclusive: Selector(10) gives 0 to 9.
            return this.rnd.Next(0, count);
        }

        /// <summary>
        /// Reverses the order of n bits inside dat and leaves the other bits as they are. With d =
        /// 0 the run starts at bit s from the low end; with d = 1 its top bit is s bits below bit
        /// 7. For dat 0x01, d = 0, s = 0, n = 4, the low bits 0001 become 1000, giving 0x08.
        /// Reading from dat while writing into the copy num keeps earlier moves from changing later
        /// reads.
        /// </summary>
        private int MakeOrder(int dat, int d, int s, int n)
        {
            int num2;
            int num = dat;
            if (d == 0)
            {
                int num3 = 1;
                for (num2 = 0; num2 < s; num2++)
                {
                    num3 = num3 << 1;
                }
                // Subtraction binds tighter than the shift, so this is 0x80 >> (8 - s - n), the
                // top bit of the run.
                int num4 = 0x80 >> (8 - s) - n;
                for (num2 = 0; num2 < n; num2++)
                {
                    if ((dat & num3) == 0)
                    {
                        num &= ~num4;
                    }
                    else
                    {
                        num |= num4;
                    }
                    num3 = num3 << 1;
                    num4 = num4 >> 1;
                }
            }
            else
            {
                // Highest bit of the run, bit 7 - s.
                int num5 = 0x80;
                for (num2 = 0; num2 < s; num2++)
                {
                    num5 = num5 >> 1;
                }
                // Lowest bit of the run; this local shadows the offset constant of the same name.
                int _HS_DAT_AREA_I = 1 << ((8 - s) - n);
                for (num2 = 0; num2 < n; num2++)
                {
                    if ((dat & num5) == 0)
                    {
                        num &= ~_HS_DAT_AREA_I;
                    }
                    else
                    {
                        num |= _HS_DAT_AREA_I;
                    }
                    num5 = num5 >> 1;
                    _HS_DAT_AREA_I = _HS_DAT_AREA_I << 1;
                }
            }
            return (num & 0xff);
        }

        /// <summary>
        /// Returns a random character whose value modulo 10 is n, so AnalNumChar recovers the
        /// digit: for n = 7 the results are 37, 47 and so on up to 117. For digits 0 to 9 every
        /// result lies between 33 and 126.
        /// </summary>
        private int MakeNumChar(int n)
        {
            int num;
            int num3;
            if (n <= 2)
            {
                num = this.Selector(9);
                // For n from 0 to 2 the base 40 + n keeps results above 32, and draws 0 to 8 keep
                // them at most 122.
                return (0x28 + n + (num * 10));
            }
            if (n <= 6)
            {
                num3 = this.Selector(10);
                return (30 + n + (num3 * 10));
            }
            // Nine draws keep the highest result at 30 + 9 + 80 = 119.
            num3 = this.Selector(9);
            return (30 + n + (num3 * 10));
        }

        private int AnalNumChar(int n)
        {
            // Works for both digit characters from MakeNumChar and plain digit values.
            return (n % 10);
        }

        /// <summary>
        /// Returns a random multiple of 16 that gives the second byte of an escape pair its high
        /// nibble. The range depends on the low nibble n, and lead + n never falls in 0x00 to 0x20
        /// or 0x80 to 0x9F. For n = 0 the choices are 0x30 to 0x70 and 0xB0 to 0xF0, for n = 15
        /// they are 0x20 to 0x70 and 0xA0 to 0xF0, and otherwise 0x20 to 0x60 and 0xA0 to 0xE0.
        /// </summary>
        private int MakeLeadChar(int n)
        {
            int num;
            if (n == 0)
            {
                num = this.Selector(10);
                return ((num < 5) ? (0x30 + (num * 0x10)) : (0xb0 + ((num - 5) * 0x10)));
            }
            if (n == 15)
            {
                num = this.Selector(12);
                return ((num < 6) ? (0x20 + (num * 0x10)) : (160 + ((num - 6) * 0x10)));
            }
            num = this.Selector(10);
            return ((num < 5) ? (0x20 + (num * 0x10)) : (160 + ((num - 5) * 0x10)));
        }

        /// <summary>
        /// Escapes one body byte. Bytes 0x00 to 0x20 and 0x30 to 0x3F become two bytes: 0x30 plus
        /// the high nibble, then a random lead plus the low nibble; other bytes pass through alone.
        /// Escaping 0x30 to 0x3F too keeps a plain byte from being read as the first byte of a
        /// pair. 0x1B becomes 0x31 followed by, for example, 0x4B.
        /// </summary>
        private int MakeCommData(byte data, out byte ch1, out byte ch2)
        {
            int num;
            int num5;
            int num2 = 0;
            int num3 = data & 0xff;
            if ((num3 >= 0) && (num3 <= 0x20))
            {
                num = 0x30 + ((num3 >> 4) & 15);
                int num4 = this.MakeLeadChar(num3 & 15);
                num5 = num4 + (num3 & 15);
                num2 = 2;
            }
            else if ((num3 >= 0x30) && (num3 <= 0x3f))
            {
                num = 0x30 + ((num3 >> 4) & 15);
                int _HS_DAT_AREA_I = this.MakeLeadChar(num3 & 15);
                num5 = _HS_DAT_AREA_I + (num3 & 15);
                num2 = 2;
            }
            else
            {
                num = data;
                num5 = 0;
                num2 = 1;
            }
            ch1 = (byte)num;
            ch2 = (byte)num5;
            return num2;
        }

        /// <summary>
        /// Inverse of MakeCommData: a first byte from 0x30 to 0x3F marks a pair, and the result
        /// joins its low nibble with the low nibble of the second, so 0x31, 0x4B gives 0x1B; any
        /// other byte stands for itself. Returns how many wire bytes were used.
        /// </summary>
        private int AnalCommData(byte ch1, byte ch2, out byte res)
        {
            int num;
            if ((ch1 < 0x30) || (ch1 > 0x3f))
            {
                num = 1;
                res = ch1;
            }
            else
            {
                num = 2;
                int num2 = (ch1 & 15) << 4;
                num2 |= ch2 & 15;
                num2 &= 0xff;
                res = (byte)num2;
            }
            return num;
        }
    }
}
