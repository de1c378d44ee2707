using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.lordevan.Rows.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TestServerConnectionAnswersTheMariaDbVersion()
        {
            Assert.Contains("MariaDB", Web.Value(Web.Form("TestServerConnection"), "string"));
        }

        [Fact]
        public void DescriptionPageLoads()
        {
            string wsdl = Web.Get("WSDL");
            Assert.Contains("<wsdl:operation name=\"PlaceOrderSoap\">", wsdl);
            Assert.Contains("name=\"EnsendaListener\"", wsdl);
        }
    }
}
