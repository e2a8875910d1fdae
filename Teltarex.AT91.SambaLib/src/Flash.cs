/*
 * Drives a device's on-chip flash over a Samba connection. The geometry (base address, size, page
 * size, plane and lock-region counts) comes from the chip definition, and hardware actions go to
 * FlashPlane objects built by FlashPlaneFactory. Write splits data into pages, patches partial
 * pages by reading them first, loads each page through Samba.WritePageBuffer, then asks the plane
 * that owns the page to program it. Lock, erase and FMR operations loop over the planes, while
 * boot and security flags go to planes[0]. Status text and progress go through the shared
 * MessageBroadcaster instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    class Flash : MemorySpace
    {
        internal Flash(Samba samba, TeltarexChipDefinition def)
        {
            // Set whether or not a definition is given; with a null definition all geometry stays
            // zero and the plane list stays empty.
            readOnly = false;

            this.samba = samba;

            if(def != null)
            {
                // set base values
                startAddr = def.FlashBaseAddress;
                size = def.FlashSize;
                // The end address is inclusive; for example, base 0x100000 with size 0x40000 gives
                // 0x13FFFF.
                endAddr = startAddr + size - 1;
                pageSize = def.FlashPageSize;
                // Integer division, so any bytes beyond the last whole page are left out of the
                // page count; for example, 262144 / 256 gives 1024 pages.
                numberOfPages = size / pageSize;
                numberOfPlanes = def.NumberOfFlashPlanes;
                numberOfLockRegions = def.NumberOfLockRegions;
                // Inverse of CanBootToRom; when true, SetBootFromFlash returns without doing
                // anything.
                alwaysBootsFromFlash = !def.CanBootToRom;

                // create planes
                planes = FlashPlaneFactory.Create(samba, def);
            }
        }

        /// <summary>
        /// Indicates if the device will boot from flash memory or ROM
        /// </summary>   
        internal bool BootsFromFlash
        {
            get { return alwaysBootsFromFlash; }
            set { alwaysBootsFromFlash = value; }
        }


        /// <summary>
        /// Updates the flash with a new update and optinally locks the locations
        /// </summary>  
        internal void UpdateFW(byte[] data, bool doLock)
        {
            // The image always starts at the flash base, and Write throws on bad input before any
            // locking is attempted.
            Write(data, startAddr);

            // Example: 1000 bytes on 256-byte pages uses 4 pages; 1024 pages over 16 regions gives
            // 64 pages per region, so ceil(4/64) = 1 region is locked.
            if (doLock)
            {
                // calculate used pages
                uint pagesUsed = (uint)Math.Ceiling((data.Length * 1.0) / pageSize);

                // calculate region length in pages
                uint lockRegionLength = numberOfPages / numberOfLockRegions;

                // calculate number of regions to be locked
                uint numOfRegions = (uint)Math.Ceiling(pagesUsed * 1.0 / lockRegionLength);

                // Locks regions from 0 upward because the image begins at the start of flash.
                for (uint i = 0; i < numOfRegions; i++)
                {
                    SetLockRegion(i, true);
                }
            }
        }

        /// <summary>
        /// Reads a section of the flash memory
        /// </summary>  
        internal byte[] ReadFW(uint size)
        {
            // Reads from the flash base without checking size against the flash size.
            return samba.ReadData(startAddr, size);
        }

        /// <summary>
        /// Writes an array of data to a given address of the flash memory.
        /// </summary>
        internal void Write(byte[] data, uint address)
        {
            if (data == null)
                throw new ArgumentNullException("Data Array", "Data array can't be null");

            if (data.Length == 0)
                throw new ArgumentOutOfRangeException("Data Array", "Data can't be empty");

            if (address < startAddr || address > endAddr)
                throw new ArgumentOutOfRangeException("Memory Address", "Address is outside of the flash address space");

            // Example: base 0x100000 and address 0x100110 with 256-byte pages gives offset 16 in
            // page 1.
            uint startingOffset = (address - startAddr) % pageSize;
            uint startingPage = (address - startAddr) / pageSize;

            // calculate the number of pages this data occupies.
            uint numberOfRequiredPages = (uint)Math.Ceiling((data.Length + startingOffset * 1.0) / pageSize);

            if (startingPage + numberOfRequiredPages > numberOfPages)
                throw new ArgumentOutOfRangeException("Data Array", "Data Exceeds Chip's Memory Size");

            uint pageNum = startingPage;
            uint pageBytes = 0;
            uint offset = 0;
            int dataIndex = 0;
            int lastPercent = -1;

            DateTime startTime = DateTime.Now;

            SendStatusMessage(string.Format("Write started: {0}", startTime));

            //break it up into pages and write in successive pages.
            while (pageNum < startingPage + numberOfRequiredPages)
            {
                SendStatusMessage(string.Format("Writing Page#: {0}", pageNum));

                // A first page with an offset takes at most pageSize - offset bytes, for example
                // 240; a smaller array takes all of it.
                if (pageNum == startingPage && startingOffset != 0)
                {
                    pageBytes = Math.Min(pageSize - startingOffset, (uint)data.Length);
                    offset = startingOffset;
                }
                else
                {
                    // Bytes left after earlier pages, capped at a page; in the example above the
                    // third page gets 500 + 16 - 512 = 4 bytes.
                    pageBytes = Math.Min(pageSize, (uint)data.Length + startingOffset - (pageSize * (pageNum - startingPage)));
                    offset = 0;
                }

                byte[] page = new byte[pageBytes];
                Array.Copy(data, dataIndex, page, 0, pageBytes);
                dataIndex += (int)pageBytes;

                WritePage(page, pageNum, offset);

                pageNum++;

                // Progress is based on pages done and sent only when the whole percentage changes.
                int percent = (int)(((pageNum - startingPage) * 100) / numberOfRequiredPages);

                if (percent != lastPercent)
                {
                    messageSender.UpdateProgress(percent);
                    lastPercent = percent;
                }                
            }

            DateTime stopTime = DateTime.Now;

            SendStatusMessage(string.Format("Write finished: {0}", stopTime));
            SendStatusMessage(string.Format("Write took: {0:N} sec", (stopTime - startTime).TotalSeconds));

            // Resets the progress display once the write is over.
            UpdateProgress(0);
        }

        /// <summary>
        /// Toggles the status of the locking bits
        /// </summary>        
        internal void ToggleLock(bool doLock)
        {
            string message = (doLock ? "L" : "Unl") + "ocking All Flash";

            SendStatusMessage(message);

            // Locked regions from all planes are read once, so only regions whose state differs
            // from the request are changed.
            List<uint> lockedRegions = GetLockedRegions();;

            for (uint region = 0; region < numberOfLockRegions; region++)
            {
                if (doLock && lockedRegions.Contains(region))
                    continue;

                if (!doLock && !lockedRegions.Contains(region))
                    continue;

                SetLockRegion(region, doLock);
            }

            SendStatusMessage(message + " Complete");
        }

        internal void SetLockRegion(uint region, bool doLock)
        {
            if (region >= numberOfLockRegions)
                throw new ArgumentOutOfRangeException("Lock Region Number", "Lock region number exceeds number of lock regions");

            foreach (FlashPlane plane in planes)
            {
                if (plane.LockRegionBelongsTo(region))
                {
                    // Converts the region to its first page, multiplying before dividing; region 3
                    // with 1024 pages and 16 regions gives page 192.
                    uint page = (region * numberOfPages / numberOfLockRegions);
                    plane.SetLockRegion(page, doLock);
                    // Only the first plane that claims the region is used; if none claims it,
                    // nothing happens.
                    return;
                }
            }
        }

        /// <summary>
        /// Erases the flash memory
        /// </summary>        
        internal void EraseAll()
        {
            SendStatusMessage("Erasing All Flash");

            // Each plane is erased in list order.
            foreach (FlashPlane plane in planes)
            {
                plane.Erase();
            }

            SendStatusMessage("Erasing All Flash Complete");
        }

        /// <summary>
        /// Specifies if the flash is locked
        /// </summary>       
        internal bool IsLocked()
        {
            SendStatusMessage("Detecting Locked Regions");

            // Stops at the first plane that reports any locked region.
            foreach (FlashPlane plane in planes)
            {
                List<uint> regions = plane.GetLockedRegions();

                if (regions.Count > 0)
                {
                    SendStatusMessage(string.Format("Locked Regions Detected on Plane {0}", plane.Idx));

                    return true;
                }
            }

            SendStatusMessage("No locked regions found");

            return false;
        }

        internal void SetFMR(bool eraseEachPage)
        {
            // The same erase-per-page setting is applied to every plane.
            SendStatusMessage(string.Format("Setting FMR on {0} Plane(s)", planes.Count));

            foreach (FlashPlane plane in planes)
            {
                SendStatusMessage(string.Format("Setting FMR on Plane {0}", plane.Idx));

                plane.SetFMR(eraseEachPage);

                SendStatusMessage(string.Format("Setting FMR on Plane {0} Complete", plane.Idx));
            }

            SendStatusMessage(string.Format("Setting FMR on {0} Plane(s) Complete", planes.Count));
        }

        internal void SetBootFromFlash()
        {
            // Chips that cannot boot to ROM already boot from flash, so no flag is written.
            if (alwaysBootsFromFlash)
                return;

            SendStatusMessage("Setting Boot From Flash Flag");

            // The boot flag is set through the first plane only.
            planes[0].SetBootFromFlash();

            SendStatusMessage("Setting Boot From Flash Flag Complete");
        }

        internal void SetSecurityBit()
        {
            SendStatusMessage("Setting Security Flag");

            // Like the boot flag, the security bit is set through the first plane only.
            planes[0].SetSecurityBit();

            SendStatusMessage("Setting Security Flag Complete");
        }

        internal List<uint> GetLockedRegions()
        {
            List<uint> regions = new List<uint>();

            foreach (FlashPlane plane in planes)
            {
                // Region lists are joined in plane order; nothing is sorted or de-duplicated.
                regions.AddRange(plane.GetLockedRegions());
            }

            return regions;
        }

        private void SendStatusMessage(string message)
        {
            messageSender.BroadcastStatus(message);
        }

        private void UpdateProgress(int value)
        {
            messageSender.UpdateProgress(value);
        }

        /// <summary>
        /// Writes a page of data with a possible offset at the page
        /// </summary>  
        private void WritePage(byte[] page, uint pageNum, uint offset = 0)
        {
            // Offset plus length must fit in one flash page.
            if (offset + page.Length > pageSize)
                throw new ArgumentOutOfRangeException("Page Size", "Page size exceeds flash page size");

            if (offset > pageSize)
                throw new ArgumentOutOfRangeException("Page Offset", "Page offset exceeds flash page size");

            if (page.Length == 0)
                throw new ArgumentOutOfRangeException("Page Array", "Data can't be empty");

            if (pageNum > numberOfPages)
                throw new ArgumentOutOfRangeException("Page Number", "Page number exceeds number of pages");

            // The local variable hides the field; page 2 of a 0x100000 base with 256-byte pages
            // starts at 0x100200.
            uint startAddr = this.startAddr + (pageNum * pageSize);
            byte[] pageData = new byte[pageSize];

            //--If the page is smaller than the flash page then we need to read the data first--
            if (page.Length < pageSize)
            {
                // For a partial page, the current page is read from the device and the new bytes
                // are laid over it at the offset, so the rest of the page keeps its content when
                // the whole page is written back.
                pageData = samba.ReadData(startAddr, pageSize);
                // copy the data on the specified offset
                Array.Copy(page, 0, pageData, offset, page.Length);

                SendStatusMessage(string.Format("Writing patrial page: page size: {0} bytes", page.Length));
            }
            else
            {
                // A full page is passed as is; the array allocated above is replaced in both
                // branches.
                pageData = page;
            }

            // Samba sends the page as 32-bit word writes, all in one string over USB and one
            // command per word otherwise.
            samba.WritePageBuffer(startAddr, pageData);

            //Start programming...
            foreach (FlashPlane plane in planes)
            {
                // Only the plane that owns the page is told to program it.
                if (plane.PageBelongsTo(pageNum))
                {
                    plane.StartPageWrite(pageNum);

                    break;
                }
            }
        }
      
        private Samba samba;
        private uint pageSize;
        private uint numberOfPages;
        private uint numberOfPlanes;
        private uint numberOfLockRegions;        
        private bool alwaysBootsFromFlash;
        /// <summary>
        /// Stays empty unless a chip definition supplied planes.
        /// </summary>
        private List<FlashPlane> planes = new List<FlashPlane>();

        /// <summary>
        /// Shared broadcaster that receives all status and progress reports.
        /// </summary>
        private MessageBroadcaster messageSender = MessageBroadcaster.Instance;
    }
}
