/*
 * Formats the gap between credit and debit as a balance string, and picks a direction label for a
 * balance, each depending on a '+' or '-' account state.
 */
using System;

namespace DBL.Tools
{
    public static class Accounting
    {
        public static string getBalance(char AccountState, decimal Cr, decimal Db)
        {
            var result = Math.Round(Math.Abs(Cr - Db), AppSetting.ROUNDING, MidpointRounding.AwayFromZero);
            string tmp = result.ToString("n");
            switch (AccountState)
            {
                case '+':
                    // Cr 150, Db 100 under '+' gives (50) without the "n" grouping; under '-' or
                    // any other state the "n" form is kept.
                    if (Cr > Db) tmp = string.Format("({0})", result);
                    break;
                case '-':
                    if (Db > Cr) tmp = string.Format("({0})", result);
                    break;
            }
            return tmp;
        }
        public static string getBalanceDesc(char AccountState, decimal Balance)
        {
            string L = "";
            // Zero, or a state other than '+' or '-', gives an empty label; '+' and '-' map each
            // sign to the opposite label.
            if (Balance == 0) L = "";
            else if (AccountState == '-')
            {
                if (Balance > 0) L = "عليــكم";
                else L = "لــكــم";
            }
            else if (AccountState == '+')
            {
                if (Balance > 0) L = "لــكــم";
                else L = "عليــكم";
            }
            return L;
        }
    }
}
