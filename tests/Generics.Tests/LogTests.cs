using System;
using Valvabex.Generics;
using Xunit;

namespace Generics.Tests
{
    public class LogTests
    {
        static void InitializeByNameFirst()
        {
            AppDomain.CurrentDomain.SetData("name", Log.Initialize("Traffic").Logger.Name);
        }

        /// <summary>
        /// Log keeps its state in static fields, so the first call is made in an application
        /// domain of its own.
        /// </summary>
        [Fact]
        public void FirstInitializeByNameReturnsTheNamedLogger()
        {
            var domain = AppDomain.CreateDomain("Log", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(InitializeByNameFirst);
                Assert.Equal("Traffic", domain.GetData("name"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
