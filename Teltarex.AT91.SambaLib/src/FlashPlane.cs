/*
 * Represents one flash plane served by its own embedded flash controller and translates
 * device-wide page and lock-region numbers into that controller's local numbering. The constructor
 * creates an Efc for controller idx and records inclusive page and region ranges. Callers pick the
 * plane with PageBelongsTo or LockRegionBelongsTo and then use the forwarding methods.
 */
using System.Collections.Generic;
using System.Linq;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    internal class FlashPlane
    {
        private Efc efc;
        private uint idx;
        private uint numberOfLockRegions;
        private uint firstLockRegionNumber;
        private uint lastLockRegionNumber;
        private uint firstPageNumber;
        private uint lastPageNumber;

        internal FlashPlane(Samba samba, uint idx, uint firstPageNumber, uint lastPageNumber, uint firstLockRegionNumber, uint lastLockRegionNumber)
        {
            this.idx = idx;
            this.efc = new Efc(samba, idx);
            this.firstPageNumber = firstPageNumber;
            this.lastPageNumber = lastPageNumber;
            this.firstLockRegionNumber = firstLockRegionNumber;
            this.lastLockRegionNumber = lastLockRegionNumber;
            // The ranges are inclusive, so regions 16 to 31 give 16. lastLockRegionNumber must not
            // be below firstLockRegionNumber, or the unsigned subtraction wraps.
            this.numberOfLockRegions = (lastLockRegionNumber - firstLockRegionNumber) + 1;
        }

        internal uint Idx
        {
            get { return idx; }
            // Changing Idx afterwards does not move the Efc, whose register addresses were fixed
            // at construction.
            set { idx = value; }
        }

        /// <summary>
        /// Only plane 0 reports support for the security and boot-from-flash flags.
        /// </summary>
        internal bool SupportsSecurityFlag
        {
            get { return idx == 0; }
        }

        internal bool SupportsBootFromFlashFlag
        {
            get { return idx == 0; }
        }

        internal bool LockRegionBelongsTo(uint region)
        {
            return region >= firstLockRegionNumber && region <= lastLockRegionNumber;
        }

        internal bool PageBelongsTo(uint pageNum)
        {
            return pageNum >= firstPageNumber && pageNum <= lastPageNumber;
        }

        internal void StartPageWrite(uint pageNum)
        {
            // The global page number is made local: with firstPageNumber 1024, page 1030 becomes
            // page 6 on this controller.
            efc.StartPageWrite(pageNum - firstPageNumber);
        }

        internal void SetFMR(bool eraseEachPage)
        {
            efc.SetFMR(eraseEachPage);
        }

        internal void SetBootFromFlash()
        {
            efc.SetBootFromFlash();
        }

        internal void SetSecurityBit()
        {
            efc.SetSecurityBit();
        }

        internal List<uint> GetLockedRegions()
        {
            // The controller numbers its regions from 0, and adding firstLockRegionNumber maps
            // them back, so local region 2 on a plane starting at 16 becomes 18.
            return this.efc.GetLockedRegions(this.numberOfLockRegions).Select(n => n + this.firstLockRegionNumber).ToList();
        }

        internal void SetLockRegion(uint pageAddr, bool doLock)
        {
            efc.SetLockRegion(pageAddr, doLock);
        }

        internal void Erase()
        {
            efc.EraseAll();
        }
    }
}
