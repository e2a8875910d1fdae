using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Services;
using Xunit;

namespace AresApp.Tests
{
    public class SettingsTests
    {
        /// <summary>Storage held in memory, as serialized copies.</summary>
        class MemoryStorage : IStorageHelper
        {
            readonly Dictionary<Guid, string> m_items = new Dictionary<Guid, string>();
            public T RetrieveObject<T>() { throw new NotSupportedException(); }
            public T RetrieveObject<T>(Guid id) { return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(m_items[id]); }
            public void StoreObject(object obj, Guid? parent = null, string itemName = null, ParameterList tags = null)
            {
                m_items[((IIdentifiable)obj).ID] = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            }
        }

        [Fact]
        public void SavedSettingsAreLoadedOnTheNextStart()
        {
            var storage = new MemoryStorage();
            var first = new AresSettingsHelper(false);
            first.Initialize(storage);
            Assert.True(first.VisionSystemSettings.AllowVisionSystem);
            Assert.False(first.SetupSettings.AllowExpiredKits);
            first.VisionSystemSettings.AllowVisionSystem = false;
            first.SetupSettings.AllowExpiredKits = true;
            first.Save();

            var next = new AresSettingsHelper(false);
            next.Initialize(storage);
            Assert.False(next.VisionSystemSettings.AllowVisionSystem);
            Assert.True(next.SetupSettings.AllowExpiredKits);
        }
    }
}
