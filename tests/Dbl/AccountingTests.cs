using DBL.Tools;
using Xunit;

namespace Tests.Dbl
{
    [Collection(TestDb.Collection)]
    public class AccountingTests
    {
        /// <summary>The comments' examples: Cr 1500.255 under '+' is "(1500.26)"; the other side is plain "n".</summary>
        [Fact]
        public void BalanceLabels()
        {
            DBL.AppSetting.ROUNDING = 2;
            Assert.Equal("(1500.26)", Accounting.getBalance('+', 1500.255m, 0));
            Assert.Equal(1500.26m.ToString("n"), Accounting.getBalance('-', 1500.255m, 0));
            Assert.Equal("(20.51)", Accounting.getBalance('-', 0, 20.505m));
            Assert.Equal(20.5m.ToString("n"), Accounting.getBalance('x', 0, 20.5m));
            Assert.Equal(new[] { "عليــكم", "لــكــم", "لــكــم", "عليــكم", "", "" },
                new[] { Accounting.getBalanceDesc('-', 5), Accounting.getBalanceDesc('-', -5), Accounting.getBalanceDesc('+', 5),
                        Accounting.getBalanceDesc('+', -5), Accounting.getBalanceDesc('+', 0), Accounting.getBalanceDesc('x', 5) });
        }
    }
}
