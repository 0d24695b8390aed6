/*
 * Splits a byte payload into blocks of at most 61 data bytes, sends each with a three-byte header,
 * and rebuilds a payload from received blocks. For sending, the byte constructor fills the block
 * array, and a cursor (_blockIndex) is walked with GetNextBlock while HasNext holds. AddHeader
 * encodes from that cursor, so every header depends on where the cursor stands. For receiving, the
 * parameterless constructor is followed by AddBlock calls that decode each header into a slot,
 * then IsBlockMissing and GetTransferBytes. Reset clears all state so the instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Utils;
using NLog;

namespace Draviza.Piro.RobotService.Gateway.Messaging
{
    public class BlockTransfer
    {
        #region Public Constructors

        public BlockTransfer(byte[] transferBytes)
        {
            _transferBytes = transferBytes;
            ProcessBytesToBlocks();
        }

        public BlockTransfer()
        {
        }

        #endregion

        #region Public Methods

        public void Reset()
        {
            _blockIndex = 0;
            _blockCount = 0;
            _blockBytes = null;
            _transferBytes = null;
        }

        public void ResetBlockIndex()
        {
            _blockIndex = 0;
        }

        /// <summary>
        /// The header comes from the current cursor, not from index 0, so this block carries the
        /// first-block marker and the block count only while the cursor is at 0.
        /// </summary>
        public byte[] GetFirstBlock()
        {
            return AddHeader(GetBlockForIndex(0));
        }

        public byte[] GetLastBlock()
        {
            // The cursor is moved so AddHeader encodes the last index, then restored so an ongoing
            // GetNextBlock sequence is not disturbed.
            int runningIndex = _blockIndex;
            _blockIndex = _blockCount - 1;
            byte[] returnBytes = AddHeader(GetBlockForIndex(_blockIndex));
            _blockIndex = runningIndex;
            return returnBytes;
        }

        public byte[] GetNextBlock()
        {
            // The header uses the cursor before it advances, so with 3 blocks the calls return
            // blocks 0, 1 and 2, and HasNext then turns false.
            byte[] returnBytes = AddHeader(GetBlockForIndex(_blockIndex));
            _blockIndex++;
            return returnBytes;
        }

        public byte[] GetBlockForIndex(int index)
        {
            return _blockBytes[index];
        }

        public byte[] AddHeader(byte[] blockBytes)
        {
            byte protocollNr = 0x01;
            byte counter1 = 0;
            byte counter2 = 0;

            // Example with 3 blocks: at index 0 the low bits carry the count 3, bit 6 is set and
            // bit 7 is 0; at index 1 the low bits carry 1, bit 6 is clear and bit 7 is set from
            // the odd index.
            byte counter1Bit0 = (byte)_blockIndex;
            byte counter1Bit7 = (byte)(_blockIndex % 2);

            //if its the first block we use the _blockCount as _blockIndex (required for device)
            if (_blockIndex == 0)
                counter1Bit0 = (byte)_blockCount;

            counter1 = counter1.SetBit(7, Convert.ToBoolean(counter1Bit7));

            if (_blockIndex == 0)
                counter1 = counter1.SetBit(6, true);
            else
                counter1 = counter1.SetBit(6, false);

            counter1 = counter1.SetBitRange(0, 5, counter1Bit0);

            // The length byte is the payload size, at most 61 for blocks built here, so a framed
            // block is at most 64 bytes.
            counter2 = (byte)blockBytes.Length;

            List<byte> tempBytes = new List<byte>();
            tempBytes.Add(protocollNr);
            tempBytes.Add(counter1);
            tempBytes.Add(counter2);
            tempBytes.AddRange(blockBytes);
            return tempBytes.ToArray();
        }

        public void AddBlock(byte[] blockToAdd)
        {
            if (blockToAdd == null || blockToAdd.Length < 3)
                throw new ArgumentException("Block is shorter than its header.", "blockToAdd");

            List<byte> blockBytes = new List<byte>(blockToAdd);
            byte counter1 = 0;
            byte counter2 = 0;

            counter1 = blockBytes[1];
            counter2 = blockBytes[2];

            blockBytes.RemoveRange(0, 3);

            // Once the header is stripped, the declared length must fit in what remains; trailing
            // bytes beyond that length are ignored by the copy below.
            if (counter2 > blockBytes.Count)
                throw new ArgumentException("Block length exceeds the received data.", "blockToAdd");

            bool lastBlock = counter1.GetBit(6);
            byte value = counter1.GetBitRange(0, 5);

            // A header with bit 6 set updates the block count and leaves the cursor unchanged, so
            // that block is stored at the previous index; otherwise the low bits pick the slot.
            if (lastBlock)
                _blockCount = value;
            else
                _blockIndex = value;


            if (_blockBytes == null)
            {
                _blockBytes = new byte[1][];
            }

            // The array grows to fit the slot, so blocks may arrive in any order and any gaps stay
            // null.
            if (_blockIndex + 1 > _blockBytes.Length)
            {
                Array.Resize(ref _blockBytes, _blockIndex + 1);
            }

            if (_blockBytes[_blockIndex] == null || _blockBytes[_blockIndex].Length != counter2)
            {
                _blockBytes[_blockIndex] = new byte[counter2];
            }

            Array.Copy(blockBytes.ToArray(), 0, _blockBytes[_blockIndex], 0, counter2);
        }

        public byte[] GetTransferBytes()
        {
            List<byte> transferData = new List<byte>();
            // Joins slots 0 to BlockCount-1 in order; a null slot or a short array makes this
            // throw, and IsBlockMissing reports that case in advance.
            for (int i = 0; i < BlockCount; i++)
            {
                transferData.AddRange(_blockBytes[i]);
            }

            return transferData.ToArray();
        }

        #endregion

        #region Public Properties

        public bool IsBlockMissing
        {
            get
            {
                // Reads _blockBytes directly, so the byte constructor or at least one AddBlock
                // call must come first.
                if (_blockBytes.Length != BlockCount || _blockBytes.Any(b => b == null))
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasNext
        {
            get
            {
                if (_blockIndex < BlockCount)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion


        public int BlockCount { get { return _blockCount; } }


        private void ProcessBytesToBlocks()
        {
            // Ceiling division: 130 bytes give 2 full blocks plus a remainder of 8, so 3 blocks of
            // 61, 61 and 8 bytes; an empty payload gives 0 blocks.
            _blockCount = _transferBytes.Length / _dataBytesPerBlock;

            if (_transferBytes.Length % _dataBytesPerBlock != 0)
            {
                _blockCount++;
            }

            _blockBytes = new byte[_blockCount][];
            for (int i = 0; i < _blockCount; i++)
            {
                if (i == _blockCount - 1)
                {
                    //last slot
                    int lastBytesCount = _transferBytes.Length - (i * _dataBytesPerBlock);
                    _blockBytes[i] = new byte[lastBytesCount];
                    Array.Copy(_transferBytes, i * _dataBytesPerBlock, _blockBytes[i], 0, lastBytesCount);
                }
                else
                {
                    _blockBytes[i] = new byte[_dataBytesPerBlock];
                    Array.Copy(_transferBytes, i * _dataBytesPerBlock, _blockBytes[i], 0, _dataBytesPerBlock);
                }
            }
        }


        private byte[] _transferBytes;
        private byte[][] _blockBytes;
        private static readonly int _dataBytesPerBlock = 61;
        //protocol data block max size 61
        private int _blockCount;

        private int _blockIndex;

    }
}
