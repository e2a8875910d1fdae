namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Address range of one memory region, by default read-only until a subclass says otherwise.
    /// </summary>
    class MemorySpace
    {
        /// <summary>
        /// Starting address of the memory space
        /// </summary>   
        internal uint StartAddr
        {
            get { return startAddr; }
            set { startAddr = value; }
        }

        /// <summary>
        /// Ending address of the memory space
        /// </summary>   
        internal uint EndAddr
        {
            get { return endAddr; }
            set { endAddr = value; }
        }

        /// <summary>
        /// Size of the memory space
        /// </summary>  
        internal uint Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// specifies weather the memory is readonly or not
        /// </summary> 
        internal bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        protected uint startAddr;
        protected uint endAddr;
        protected uint size;
        /// <summary>
        /// Defaults to read-only; Flash clears it in its constructor.
        /// </summary>
        protected bool readOnly = true;
    }
}
