using System;
using System.Globalization;
using TALNENOR.Models.Enum.Bluetooth;

namespace TALNENOR.Models.Bluetooth
{
    /// <summary>
    /// An instruction sent to the station and the answer it gets, "&lt;v" code(3) result(3) "=" data
    /// "\r" (see BluetoothConstants); the answer may arrive in several parts.
    /// </summary>
    public class BleInstructionWithResponse
    {
        private const string AnswerStart = "<v";
        private bool receivedInParts;

        /// <summary>
        /// The instruction is the frame sent, null for a station event (kind N000).
        /// </summary>
        public BleInstructionWithResponse(string instruction, BleInstruction kind)
        {
            Instruction = instruction;
            InstructionKind = kind;
        }

        public string Instruction { get; }

        /// <summary>
        /// For a station event this becomes the instruction named in the event once it is set.
        /// </summary>
        public BleInstruction InstructionKind { get; private set; }

        public bool HasResponse { get; private set; }

        public bool IsContentDownloading { get; set; }

        /// <summary>
        /// The answer text as received, header included.
        /// </summary>
        public string Content { get; private set; }

        /// <summary>
        /// True for an answer without a readable header, or with a bad token, unknown instruction
        /// or refused result.
        /// </summary>
        public bool IsErrorResponse
        {
            get
            {
                var result = default(BleResponse);
                return HasResponse && (!GetResponse(ref result) || (result != BleResponse.Ok && result != BleResponse.PlugStatus));
            }
        }

        public void SetResponse(string response)
        {
            Content = response;
            HasResponse = true;
            if (InstructionKind == BleInstruction.N000 && TryReadHeader(out int code, out _))
            {
                InstructionKind = (BleInstruction)code;
            }
        }

        public void SetPartialContent(string content)
        {
            receivedInParts = true;
            Content += content;
        }

        /// <summary>
        /// False until a whole answer with a readable header is there.
        /// </summary>
        public bool GetResponse(ref BleResponse response)
        {
            if (!HasResponse || !TryReadHeader(out _, out int result))
            {
                return false;
            }
            response = (BleResponse)result;
            return true;
        }

        /// <summary>
        /// The data of the answer, without header and end of frame; false and null for an error
        /// answer.
        /// </summary>
        public bool GetResponse(out string data)
        {
            data = null;
            var result = default(BleResponse);
            if (!GetResponse(ref result) || IsErrorResponse)
            {
                return false;
            }
            var start = Content.IndexOf('=', Content.IndexOf(AnswerStart, StringComparison.Ordinal)) + 1;
            data = Content.Substring(start).TrimEnd('\r', '\n');
            return true;
        }

        /// <summary>
        /// True when the answer came in several parts, so its data is read with GetResponse.
        /// </summary>
        public bool HasMissingContent()
        {
            return receivedInParts;
        }

        private bool TryReadHeader(out int code, out int result)
        {
            code = result = 0;
            var start = Content?.IndexOf(AnswerStart, StringComparison.Ordinal) ?? -1;
            // "<v" code(3) result(3) "=": example "<v011002=000P" is plug status 011, result 002.
            return start >= 0 && Content.Length >= start + 9 && Content[start + 8] == '='
                && int.TryParse(Content.Substring(start + 2, 3), NumberStyles.None, CultureInfo.InvariantCulture, out code)
                && int.TryParse(Content.Substring(start + 5, 3), NumberStyles.None, CultureInfo.InvariantCulture, out result);
        }
    }
}
