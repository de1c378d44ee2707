/*
 * Asks the order-type services which types a customer may use and compares the answers with the
 * grants the constructor inserts. A customer who is not the user's must get a fault and no types.
 */
using Xunit;

namespace com.lordevan.Rows.Tests
{
    public class OrderTypeTests
    {
        private readonly int _customer, _other, _sameDay, _overnight, _rush, _regular, _nextMorning;
        private readonly string _user;

        /// <summary>
        /// The user's customer may use Rush (same day) and Next morning (overnight); another customer Regular (same day).
        /// </summary>
        public OrderTypeTests()
        {
            _user = Web.NewUser(out _customer);
            _other = Web.NewCustomer();
            _sameDay = Web.NewId();
            _overnight = Web.NewId();
            _rush = Web.NewId();
            _regular = Web.NewId();
            _nextMorning = Web.NewId();
            // Regular shares the Same day service type but is granted only to the other customer,
            // so it must not appear in the user's answers.
            Web.Sql("INSERT INTO ServiceTypes VALUES (@SameDay, 'Same day'), (@Overnight, 'Overnight');"
                + " INSERT INTO OrderTypes VALUES (@Rush, 'Rush', @SameDay), (@Regular, 'Regular', @SameDay), (@NextMorning, 'Next morning', @Overnight);"
                + " INSERT INTO CustomerOrderTypes VALUES (@Customer, @Rush), (@Customer, @NextMorning), (@Other, @Regular)",
                "@SameDay", _sameDay, "@Overnight", _overnight, "@Rush", _rush, "@Regular", _regular, "@NextMorning", _nextMorning, "@Customer", _customer, "@Other", _other);
        }

        private string Call(int customer)
        {
            // Each call authenticates the same user and changes only the customer asked about.
            return "<userName>" + _user + "</userName><authenticationToken>" + Web.Hash("secret") + "</authenticationToken><customerId>" + customer + "</customerId>";
        }

        [Fact]
        public void GetAllServiceTypesAreThoseOfTheCustomersOrderTypes()
        {
            // Rush gives Same day and Next morning gives Overnight, in that order.
            Assert.Equal(new[] { _sameDay.ToString(), _overnight.ToString() }, Web.Values(Web.Soap("GetAllServiceTypes", Call(_customer)), "ServiceTypeId"));
        }

        [Fact]
        public void GetAvailableOrderTypesAreAllTheCustomersOwn()
        {
            // Both granted types come back; Regular does not.
            Assert.Equal(new[] { "Rush", "Next morning" }, Web.Values(Web.Soap("GetAvailableOrderTypes", Call(_customer)), "Description"));
        }

        [Fact]
        public void GetAvailableOrderTypesByServiceTypeAreThoseOfThatServiceType()
        {
            // Only the service type narrows the answer here; Rush is Same day and drops out.
            var answer = Web.Soap("GetAvailableOrderTypesByServiceType", Call(_customer) + "<serviceType>" + _overnight
                + "</serviceType><originAddress /><destinationAddress /><weight>1</weight><pieces>1</pieces><readyTime>2026-12-14T09:00:00</readyTime>");
            Assert.Equal(new[] { "Next morning" }, Web.Values(answer, "Description"));
        }

        [Fact]
        public void ACustomerThatIsNotTheUsersIsAFault()
        {
            var answer = Web.Soap("GetAvailableOrderTypes", Call(_other));
            Assert.NotNull(Web.Value(answer, "faultstring"));
            // A fault carries no OrderType elements.
            Assert.Empty(Web.Values(answer, "OrderType"));
            // The service-type call refuses the same customer.
            Assert.NotNull(Web.Value(Web.Soap("GetAllServiceTypes", Call(_other)), "faultstring"));
        }
    }
}
