/*
 * Models filter slots at fixed positions in millimetres; each slot holds a FilterInfo with name,
 * wavelength, bandwidth and a reference-channel flag. A slot counts as occupied only when its
 * filter name is non-empty. AddFilter uses this rule to fill the first free slot, while SetFilter
 * overwrites a slot chosen by index. FilterInfos reads or replaces all slot contents in slot
 * order. GuidFactory computes the set's ID from the FilterSet type and the name.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
    [DataContract(Namespace = "")]
    public class FilterInfo
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Wavelength { get; set; }
        [DataMember]
        public int Bandwidth { get; set; }
        [DataMember]
        public bool IgnoreReferenceChannel { get; set; }
    }

    [DataContract(Namespace = "")]
    public class FilterSet : IIdentifiableName
    {
        public FilterSet() { }

        public FilterSet(string name, IEnumerable<double> locationsMM, FilterSetType type)
        {
            Name = name;
            Type = type;
            List<FilterSlot> slots = new List<FilterSlot>();
            // One empty slot per location, in the given order. Example: locations 0, 12.5 and 25
            // give three empty slots at indexes 0, 1 and 2.
            slots.AddRange(locationsMM.Select(locationMM => new FilterSlot { LocationInMM = locationMM }));
            FilterSlots = slots;
            ID = GuidFactory.FromString(typeof(FilterSet), name);
        }

        [DataMember]
        public FilterSetType Type { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public List<FilterSlot> FilterSlots { get; set; }

        public FilterSlot this[int index]
        {
            get { return FilterSlots[index]; }
        }

        public FilterSlot AddFilter(string name, int wavelenght, int bandwidth = 0)
        {
            // Picks the first slot, in list order, whose filter name is null or empty; if there is
            // none, NotNull fails with the message given.
            var slot = FilterSlots.Where(f => !f.HasFilter).FirstOrDefault();
            Validations.NotNull(slot, "Filter paddle doesn't have any empty slots");

            FilterInfo filterInfo = new FilterInfo()
            {
                Name = name,
                Wavelength = wavelenght,
                Bandwidth = bandwidth,
            };

            // Replaces the slot's whole FilterInfo, so IgnoreReferenceChannel goes back to false.
            slot.FilterInfo = filterInfo;
            return slot;
        }

        public FilterSlot SetFilter(int slotIndex, string name, int wavelenght, int bandwidth = 0) 
        {
            // Overwrites the slot whether or not it already holds a filter; an out-of-range index
            // throws from the list.
            var slot = FilterSlots[slotIndex];

            FilterInfo filterInfo = new FilterInfo()
            {
                Name = name,
                Wavelength = wavelenght,
                Bandwidth = bandwidth,
            };

            slot.FilterInfo = filterInfo;
            return slot;
        }

        /// <summary>
        /// Returns a new list holding the slots' own FilterInfo objects. Editing an item changes
        /// its slot, but adding or removing items does not.
        /// </summary>
        public List<FilterInfo> FilterInfos 
        {
            get 
            {
                List<FilterInfo> infos = new List<FilterInfo>();

                foreach (var slot in FilterSlots)
                {
                    infos.Add(slot.FilterInfo);
                }
                return infos;
            }
            set 
            {
                // The new list needs exactly one entry per slot. Entry i goes to slot i, and the
                // objects are assigned, not copied.
                Validations.IsTrue(FilterSlots.Count() == value.Count(), "Invalid filter info list size");
                int slotIndex = 0;
                foreach (var slot in FilterSlots)
                {
                    slot.FilterInfo = value.ElementAt(slotIndex++);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Name, string.Join(",", FilterSlots));
        }
    }

    [DataContract(Namespace = "")]
    public class FilterSlot
    {
        /// <summary>
        /// A fresh slot gets an empty FilterInfo, so the pass-through properties and HasFilter work
        /// without null checks.
        /// </summary>
        public FilterSlot()
        {
            FilterInfo = new FilterInfo();
        }

        /// <summary>
        /// The filter is stored as given; a null filter makes Name, HasFilter and the other
        /// pass-through members throw.
        /// </summary>
        public FilterSlot(FilterInfo filter, double locationInMm, bool isEditable = false)
        {
            FilterInfo = filter;
            LocationInMM = locationInMm;
            IsEditable = isEditable;
        }

        [DataMember]
        public FilterInfo FilterInfo { get; set; }
        public string Name
        {
            get { return FilterInfo.Name; }
            set { FilterInfo.Name = value; }
        }
        public int Wavelength
        {
            get { return FilterInfo.Wavelength; }
            set { FilterInfo.Wavelength = value; }
        }
        public int Bandwidth
        {
            get { return FilterInfo.Bandwidth; }
            set { FilterInfo.Bandwidth = value; }
        }
        public bool IgnoreReferenceChannel
        {
            get { return FilterInfo.IgnoreReferenceChannel; }
            set { FilterInfo.IgnoreReferenceChannel = value; }
        }
        [DataMember]
        public double LocationInMM { get; set; }
        [DataMember]
        public bool IsEditable { get; set; }
        /// <summary>
        /// Occupancy depends only on the name: a filter with a wavelength but no name counts as
        /// empty.
        /// </summary>
        public bool HasFilter
        {
            get { return !string.IsNullOrEmpty(FilterInfo.Name); }
        }
    }

    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(FilterSlot))]
    public class FilterSlotList : List<FilterSlot>
    {
        public FilterSlotList()
        {
        }
    }
}
