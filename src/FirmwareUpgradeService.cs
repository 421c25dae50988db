/*
 * Uploads a .bin firmware image to an instrument over a serial port. Upgrade resets the run state
 * and opens a new serial connection, closing the shared instrument connection first. It then runs
 * the send sequence, closes the connection in a finally block, stores any exception in Error, and
 * sets Progress to 1. SendUpgradeFile announces the file length in up to five attempts, then
 * streams the file in 512-byte packets numbered from 1, checking each echoed packet number. It
 * ends by sending an XOR checksum of all bytes and comparing the echo. AbortUpgrade raises a flag
 * that the byte loop polls, then waits for Progress to reach 1.
 */
using System;
using System.IO;
using System.Timers;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Communications.Protocols;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// FirmwareUpgradeService, 固件升级服务
    /// </summary>
    public class FirmwareUpgradeService
    {
        /// <summary>
        /// Only read by Connect, which turns it into a serial address.
        /// </summary>
        private readonly string portName;
        private readonly string binFilePath;
        /// <summary>
        /// Replaced on every Connect; the protocol objects in SendUpgradeFile are created from it,
        /// so Connect must run first.
        /// </summary>
        private SerialConnection conn;
        /// <summary>
        /// File size in bytes; it is sent in the handshake and used as the progress denominator.
        /// </summary>
        private int _totalFileLength;
        /// <summary>
        /// Count of bytes read so far, including bytes still in an unsent packet; reset by each
        /// Upgrade.
        /// </summary>
        private int _sendFileLength;
        /// <summary>
        /// Set by AbortUpgrade and checked before each byte is read.
        /// </summary>
        private bool _isRequestStop;
        /// <summary>
        /// Number of failed handshake attempts; sending starts only if one of five attempts
        /// succeeds.
        /// </summary>
        private int _conCount;
        /// <summary>
        /// Set true by Upgrade; while false, AbortUpgrade does not wait.
        /// </summary>
        private bool _isUpgradeStarted;

        /// <summary>
        /// 进度信息
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// 是否升级结束
        /// </summary>
        public bool IsFinished { get { return Progress == 1; } }


        /// <summary>
        /// 是否升级成功
        /// </summary>
        public bool IsUpgradeSuccess { get; private set; }


        /// <summary>
        /// Holds the exception caught by the last Upgrade, or null if none was thrown; Upgrade
        /// clears it at the start.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// FirmwareUpgrateService, 固件升级服务
        /// </summary>
        /// <param name="portName">COM口号</param>
        /// <param name="binFilePath">.bin文件地址</param>
        public FirmwareUpgradeService(string portName, string binFilePath)
        {
            // Nothing is opened or read here; the port and file are first used when Upgrade runs.
            this.portName = portName;
            this.binFilePath = binFilePath;
        }

        /// <summary>
        /// 终止升级操作
        /// </summary>
        public void AbortUpgrade()
        {
            // Progress reaches 1 only when Upgrade returns, so this blocks the caller until the
            // running upgrade stops at its next byte check. Before any upgrade it returns at once.
            _isRequestStop = true;
            while (_isUpgradeStarted && !IsFinished)
            {
                System.Threading.Thread.Sleep(10);
            }

            // The flag is cleared so that a later Upgrade is not stopped at its first byte.
            _isRequestStop = false;
        }

        /// <summary>
        /// 升级操作
        /// </summary>
        public void Upgrade()
        {
            // All result state is reset, so the same instance can run Upgrade again.
            Error = null;
            Progress = 0;
            // Set before connecting, so an AbortUpgrade call made during the handshake still waits
            // for the run to end.
            _isUpgradeStarted = true;
            IsUpgradeSuccess = false;
            _conCount = 0;
            _sendFileLength = 0;
            try
            {
                // If Connect throws, Disconnect is not reached; the catch below records the error.
                Connect();
                try
                {
                    SendUpgradeFile();
                }
                finally
                {
                    // Runs whether sending succeeds, returns early on abort, or throws, so the
                    // port is released before Error is set.
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            // Set on success, failure and abort alike, so IsFinished means only that the run has
            // ended. Callers tell the outcome from IsUpgradeSuccess and Error; an abort leaves
            // both false and null.
            Progress = 1d;
        }

        private void Connect()
        {
            // The application-wide instrument connection is closed if it is open, and this service
            // then opens its own connection on the same kind of address.
            if (PcrInstrument.Current.IsConnected)
            {
                PcrInstrument.Current.Close();
            }

            conn = new SerialConnection();
            // Each protocol exchange below waits at most one second for a reply.
            conn.ReadTimeoutMillseconds = 1000;
            conn.Open(InstrumentAddress.CreateSerialAddress(portName));
        }

        private void Disconnect()
        {
            conn.Close();
        }

        private void SendUpgradeFile()
        {
            // Both protocol objects are created once and reused for every packet and for the final
            // checksum.
            var sendFilePkt = conn.CreateProtocol<SendUpdateDataProtocol>();
            var hardUpdateVerify = conn.CreateProtocol<HardUpdateVerifyProtocol>();
            using (var fs = new FileStream(binFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var br = new BinaryReader(fs))
                {
                    try
                    {

                        // The length comes from the stream, not from a count of bytes read.
                        _totalFileLength = (int)fs.Length;
                        bool isSuccess = false;
                        // Up to five handshakes, one second apart; a reply of callbackResult 1
                        // ends the loop as accepted.
                        while (_conCount < 5)
                        {
                            var getFlag = conn.CreateProtocol<HardUpdateProtocol>();
                            // Sent big-endian: a 1000-byte file gives 00 00 03 E8.
                            getFlag.fileLenth = intToBytes(_totalFileLength);
                            getFlag.Execute();
                            if (getFlag.callbackResult == 1)
                            {
                                isSuccess = true;
                                break;
                            }
                            _conCount++;
                            System.Threading.Thread.Sleep(1000);
                        }
                        if (isSuccess)
                        {
                            // Running XOR of every file byte; it is compared with the device's
                            // echo at the end.
                            byte sum = 0;
                            int packetLength = 0;
                            int packetNo = 1;
                            var packet = new byte[512];
                            try
                            {
                                while (true)
                                {
                                    // An abort returns from the whole method at once, without an
                                    // exception and without reaching the success lines at the end,
                                    // so IsUpgradeSuccess stays false.
                                    if (_isRequestStop)
                                    {
                                        return;
                                    }

                                    // ReadByte throws EndOfStreamException after the last byte,
                                    // and that exception is what ends this loop.
                                    var currentData = br.ReadByte();
                                    packet[packetLength] = currentData;

                                    packetLength = packetLength + 1;
                                    // Example: bytes 0x12 then 0x34 give 0x12 ^ 0x34 = 0x26.
                                    sum = (byte)(sum ^ currentData);
                                    if (packetLength == 512)
                                    {
                                        sendFilePkt.packetNo = intToBytes(packetNo);
                                        sendFilePkt.fileContent = packet;
                                        // Packets are numbered from 1, and the number goes
                                        // big-endian through intToBytes.
                                        sendFilePkt.Execute();

                                        // The echoed number is read with BitConverter, which uses
                                        // the host's byte order. SwapInt32 reverses the bytes, so
                                        // on a little-endian host the echo 00 00 00 02 is compared
                                        // as 2. A mismatch throws, and the catch below rethrows it
                                        // with the same message.
                                        if (SwapInt32(BitConverter.ToInt32(sendFilePkt.packetNoCallBack, 0)) != packetNo)
                                        {
                                            throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                                        }

                                        packetNo = packetNo + 1;
                                        packetLength = 0;
                                        // A fresh buffer is used so the array just handed to the
                                        // protocol is not overwritten and the next partial packet
                                        // has a zero tail.
                                        packet = new byte[512];
                                    }
                                    _sendFileLength++;
                                    // Dividing by length+1 keeps Progress below 1 while sending:
                                    // after all 1024 bytes of a 1024-byte file it is 1024/1025.
                                    // Only Upgrade then sets it to exactly 1, and an empty file
                                    // gives 0/1, not a division by zero.
                                    Progress = (double)_sendFileLength / (_totalFileLength + 1);
                                }
                            }
                            catch (EndOfStreamException)
                            {
                                // This sends the partly filled last packet. Its unused tail stays
                                // zero because each packet buffer is new.
                                if (packetLength != 0)
                                {
                                    sendFilePkt.packetNo = intToBytes(packetNo);
                                    sendFilePkt.fileContent = packet;
                                    sendFilePkt.Execute();

                                    if (SwapInt32(BitConverter.ToInt32(sendFilePkt.packetNoCallBack, 0)) != packetNo)
                                    {
                                        throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any error in the packet loop other than end of file, including
                                // the packet-number mismatch above, becomes this exception.
                                throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                            }


                            // Verification runs only after the last packet; the device must echo
                            // the same XOR value.
                            hardUpdateVerify.sum = sum;
                            hardUpdateVerify.Execute();
                            if (hardUpdateVerify.sumCallback != hardUpdateVerify.sum)
                            {
                                throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                            }
                        }
                        else
                        {
                            // Reached when all five handshakes failed.
                            throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));//没有找到仪器
                        }
                    }
                    catch (Exception)
                    {
                        // Every exception from the handshake, packets or checksum is rethrown here
                        // with the same localized message, without the original as inner
                        // exception. Upgrade stores it in Error.
                        throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                    }
                }
            }
            // Reached only after the checksum echo matched.
            Progress = 1d;
            IsUpgradeSuccess = true;
            conn.Close();
        }

        /// <summary>
        /// 把int转换为bytes
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public byte[] intToBytes(int value)
        {
            // Big-endian order, most significant byte first: 513 gives 00 00 02 01.
            byte[] src = new byte[4];
            src[0] = (byte)((value >> 24) & 0xFF);
            src[1] = (byte)((value >> 16) & 0xFF);
            src[2] = (byte)((value >> 8) & 0xFF);
            src[3] = (byte)(value & 0xFF);
            return src;
        }

        /// <summary>
        /// 高低字节互换(32位)
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Int32 SwapInt32(Int32 v)
        {
            // Reverses all four bytes. Each 16-bit half is swapped and the two halves change
            // places, so 0x01020304 becomes 0x04030201. The & 0xFFFF masks drop sign extension
            // from negative Int16 values.
            return ((SwapInt16((Int16)v) & 0xFFFF) << 0x10) | (SwapInt16((Int16)(v >> 0x10)) & 0xFFFF);
        }

        /// <summary>
        /// 高低字节互换(16位)
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Int16 SwapInt16(Int16 v)
        {
            // Swaps the two bytes, so 0x1234 becomes 0x3412; the & 0xff after the shift drops sign
            // bits of negative inputs.
            return (Int16)(((v & 0xff) << 8) | ((v >> 8) & 0xff));
        }
    }
}
