/*
 * Checks the settings services: the database version text, the server settings read from
 * DispatchConfiguration and app settings, the postal offset with its server bias, a user's
 * shipping labels, and the service description page.
 */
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
        public void GetServerSettingsAnswersTheSettings()
        {
            // DisableTestParallelization in this file keeps tests of other classes from seeing
            // these values while they are set.
            Web.Sql("UPDATE DispatchConfiguration SET SyradexId = 42, CityGridOffset = -30");
            try
            {
                var answer = Web.Soap("GetServerSettings", "");
                Assert.Equal("42", Web.Value(answer, "SyradexId"));
                Assert.Equal("http://localhost/tracking/", Web.Value(answer, "TrackingUrl"));
                Assert.Equal("-30", Web.Value(answer, "CityGridOffset"));
            }
            finally
            {
                // Restored in finally, so a failed assertion still leaves 1 and 0 for later tests.
                Web.Sql("UPDATE DispatchConfiguration SET SyradexId = 1, CityGridOffset = 0");
            }
        }

        [Fact]
        public void GetPostalOffsetAddsTheServerBiasToThePostalCodesOffset()
        {
            Func<string, int> offset = zip => Convert.ToInt32(Web.Value(Web.Form("GetPostalOffset", "postalCode", zip), "int"));
            // Worked case: the offset for 90001 is 3 less than the offset for 10001.
            Assert.Equal(-3, offset("90001") - offset("10001"));
            Web.Sql("UPDATE DispatchConfiguration SET ServerBias = 2");
            int withBias;
            try
            {
                withBias = offset("10001");
            }
            finally
            {
                Web.Sql("UPDATE DispatchConfiguration SET ServerBias = NULL");
            }
            // A ServerBias of 2 adds exactly 2; NULL means no bias.
            Assert.Equal(offset("10001") + 2, withBias);
        }

        [Fact]
        public void GetCustomShippingLabelsAreTheUsersOwn()
        {
            int id = Web.NewId();
            // Ids 100000 apart stay distinct; only this user's procedure type 5 rows should come
            // back, and the user name holds an apostrophe that must still match.
            Web.Sql("INSERT INTO CustomProcedures VALUES (@A, 5, @User, 'Label A'), (@B, 5, @User, 'Label B'), (@C, 5, @Other, 'Label C'), (@D, 4, @User, 'Report')",
                "@A", id, "@B", id + 100000, "@C", id + 200000, "@D", id + 300000, "@User", "o'neil" + id, "@Other", "other" + id);
            var answer = Web.Form("GetCustomShippingLabels", "userName", "o'neil" + id);
            Assert.Equal(new[] { "Label A", "Label B" }, Web.Values(answer, "Description"));
            Assert.Equal(id.ToString(), Web.Value(answer, "ProcedureId"));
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
