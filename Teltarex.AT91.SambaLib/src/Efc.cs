/*
 * Drives one embedded flash controller over a Samba link by writing command words to its control
 * register and polling its status register. Every operation goes through WriteConfigRegister,
 * which waits for the status ready bit, writes the command tagged with the protection key, then
 * waits again. As a result commands run one at a time, and each returns only after the controller
 * reports ready or throws FlashException. Register addresses are fixed per controller in the
 * constructor. Status and mode words are decoded with the bit helpers at the end.
 */
using System.Collections.Generic;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    internal class Efc
    {
        /// <summary>
        /// Command codes go in the low bits of the control register word; any operand (page or bit
        /// number) sits above them from bit 8.
        /// </summary>
        private enum Commands : uint
        {
            WritePage = 0x1,
            SetLockBit = 0x2,
            WriteAndLockPage = 0x3,
            ClearLockBit = 0x4,
            EraseAll = 0x8,
            SetGPNVMBit = 0xB,
            ClearGPNVMBit = 0xD,
            SetSecurityBit = 0xF
        };

        //Flash Status Register Bitfield Defintions
        private enum FSRbits
        {
            /// <summary>
            /// Bit offsets into the status register; the lock status bits run consecutively, so
            /// lock region i is tested at bit 16 + i.
            /// </summary>
            Ready = 0, LockError = 2, ProgramError = 3, Security = 4, GPNVM0 = 8, GPNVM1 = 9, GPNVM2 = 10,
            LockStatusRegion0 = 16, LockStatusRegion1, LockStatusRegion2, LockStatusRegion3,
            LockStatusRegion4, LockStatusRegion5, LockStatusRegion6, LockStatusRegion7, LockStatusRegion8,
            LockStatusRegion9, LockStatusRegion10, LockStatusRegion11, LockStatusRegion12, LockStatusRegion13,
            LockStatusRegion14, LockStatusRegion15
        };

        private uint flashModeRegisterAddr;
        private uint flashControlRegisterAddr;
        private uint flashStatusRegisterAddr;
        private Samba samba;
        private MessageBroadcaster messageSender = MessageBroadcaster.Instance;

        internal Efc(Samba samba, uint EfcNum)
        {
            this.samba = samba;
            // Each controller's registers sit at the controller-0 address plus
            // EFCRegisterAddrIncrement times the controller number, so controller 0 uses the base
            // addresses unchanged.
            flashModeRegisterAddr = (uint)SAM7Syntax.RegisterAddress.MC_FMR_EFC0 + SAM7Syntax.EFCRegisterAddrIncrement * EfcNum;
            flashControlRegisterAddr = (uint)SAM7Syntax.RegisterAddress.MC_FCR_EFC0 + SAM7Syntax.EFCRegisterAddrIncrement * EfcNum;
            flashStatusRegisterAddr = (uint)SAM7Syntax.RegisterAddress.MC_FSR_EFC0 + SAM7Syntax.EFCRegisterAddrIncrement * EfcNum;
        }

        internal void StartPageWrite(uint pageNum)
        {
            // The page number goes in from bit 8 and the command in the low bits, so page 5 gives
            // 0x501 before WriteConfigRegister adds the key.
            WriteConfigRegister(flashControlRegisterAddr, (pageNum << 8) | (uint)Commands.WritePage);
        }
        /// <summary>
        /// Polls the status register up to 500 times, sleeping at least 1 ms after each read that
        /// is not ready, and throws FlashException on a lock error, a program error or a timeout.
        /// </summary>
        private void WaitFSR()
        {
            int tick = 0;
            const int CheckLimit = 500;
            uint fsr = 0;

            while (++tick <= CheckLimit)
            {
                fsr = samba.ReadWord(flashStatusRegisterAddr);
                // Error bits are checked before the ready bit, so an error reported together with
                // ready still throws.
                if (TestBitSet(fsr, (uint)FSRbits.LockError))
                {
                    throw new FlashException("Flash Lock Error");
                }
                if (TestBitSet(fsr, (uint)FSRbits.ProgramError))
                {
                    throw new FlashException("Flash Program Error");
                }
                if (TestBitSet(fsr, (uint)FSRbits.Ready))
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
            // tick only exceeds the limit when the loop ran out without seeing ready; a break
            // leaves it at 500 or less.
            if (tick > CheckLimit)
            {
                throw new FlashException("Flash CMD Error - Wait for Flash Ready Flag Timed Out");
            }
        }

        internal void SetFMR(bool eraseEachPage)
        {
            // Read-modify-write keeps the other mode bits the controller already holds.
            uint fmr = samba.ReadWord(flashModeRegisterAddr);
            if (eraseEachPage)
            {
                // eraseEachPage true clears bit 7; false sets it.
                fmr &= ~(1u << 7);
            }
            else
            {
                fmr |= 1u << 7;
            }

            // If the 8-bit field at bits 16 to 23 reads zero, it is set to 0x34; a nonzero value
            // already there is kept.
            if (GetField(fmr, 16, 8) == 0)
            {
                fmr |= 0x34u << 16;
            }

            WriteConfigRegister(flashModeRegisterAddr, fmr);
        }

        internal void SetBootFromFlash()
        {
            // Operand 2 in the page field selects which GPNVM bit the set command acts on.
            WriteConfigRegister(flashControlRegisterAddr, (2u << 8) | (uint)Commands.SetGPNVMBit);
        }

        internal void SetSecurityBit()
        {
            WriteConfigRegister(flashControlRegisterAddr, (uint)Commands.SetSecurityBit);
        }

        internal List<uint> GetLockedRegions(uint numberOfLockRegions)
        {
            List<uint> lockedRegions = new List<uint>();

            // The status register is read once, so all regions come from the same snapshot; the
            // returned numbers are local to this controller and start at 0.
            uint fsr = samba.ReadWord(flashStatusRegisterAddr);
            for (uint i = 0; i < numberOfLockRegions; ++i)
            {
                if (TestBitSet(fsr, (uint)FSRbits.LockStatusRegion0 + i))
                {
                    lockedRegions.Add(i);
                }
            }
            return lockedRegions;
        }

        internal void SetLockRegion(uint pageAddr, bool doLock)
        {
            uint cmd = doLock ? (uint)Commands.SetLockBit : (uint)Commands.ClearLockBit;
            // pageAddr is shifted into the operand field as given, with no range check here.
            WriteConfigRegister(flashControlRegisterAddr, (pageAddr << 8) | cmd);
        }

        internal void EraseAll()
        {
            WriteConfigRegister(flashControlRegisterAddr, (uint)Commands.EraseAll);
        }

        private void WriteConfigRegister(uint address, uint value)
        {
            // The key fills the top byte, so value is expected to fit in the low 24 bits; any
            // higher bits are ORed into the key byte.
            const uint flashKeyWriteCommand = SAM7Syntax.EFCWriteProtKey << 24;
            // Waiting first keeps a new command from being issued while the previous one is still
            // running; waiting afterwards lets the caller see completion or the error it raised.
            WaitFSR();
            samba.WriteWord(address, flashKeyWriteCommand | value);
            WaitFSR();
        }

        private bool TestBitSet(uint value, uint offset)
        {
            return GetField(value, offset, 1) == 1;
        }
        private uint GetField(uint value, uint offset, uint length)
        {
            // Shifts the field down and masks length bits: value 0x00340080, offset 16, length 8
            // gives 0x34. Lengths 1 to 31 work; C# masks a shift count of 32 to 0.
            return ((value >> (int)offset) & ~(uint.MaxValue << (int)length));
        }
    }
}
