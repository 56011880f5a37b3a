using System.Transactions;
using DORNEFEN.Data;
using Xunit;

namespace DORNEFEN.Tests;

public class TransactieTests
{
    [Fact]
    public void OverrideMaximumTimeoutRaisesTheCeiling()
    {
        Transactie.OverrideMaximumTimeout(TimeSpan.FromHours(3));
        Assert.Equal(TimeSpan.FromHours(3), TransactionManager.MaximumTimeout);
    }
}
