/*
 * Windows Forms tests of the themed base forms. One opens a VAT report and pumps the message loop
 * so its load and theming run. It then checks the backdrop colour and the from-date, clicks the
 * exit button, and expects the form to be disposed. The other applies ThemeManager to a form
 * holding a tab control and checks that a page added afterwards also gets the card colour.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalveRix;
using ZalveRix.CustomControl;
using ZalveRix.Theme;

namespace Tests.Ui
{
    [Collection("Windows")]
    public class BaseFormsTests
    {
        /// <summary>A report (rptParent) opens themed, its dates at today, and its own Exit closes it.</summary>
        [Fact]
        public void ReportOpensThemedAtTodayAndExitCloses()
        {
            cUserCookie.DatType = 'G';
            using (var f = new ZalveRix.GUI.Reports.VAT.rptVAT())
            {
                f.Show();
                Application.DoEvents();
                Assert.Equal(AppTheme.Primary, f.BackColor);
                var from = (DateControl)f.Controls.Find("dtFrom", false)[0];
                // getDateAsInt gives the date as yyyymmdd, so 15 January 2025 would be 2025*10000
                // + 1*100 + 15 = 20250115.
                Assert.Equal(DateTime.Today.Year * 10000 + DateTime.Today.Month * 100 + DateTime.Today.Day, from.getDateAsInt());
                ((Button)f.Controls.Find("btnExit", false)[0]).PerformClick();
                Application.DoEvents();
                Assert.True(f.IsDisposed);
            }
        }

        /// <summary>The theme gives a tab control's pages the card colour, a page added later too.</summary>
        [Fact]
        public void ThemeGivesTabPagesTheCardColour()
        {
            using (var f = new Form())
            {
                var tabs = new TabControl();
                tabs.TabPages.Add(new TabPage("أ"));
                f.Controls.Add(tabs);
                ThemeManager.Apply(f);
                tabs.TabPages.Add(new TabPage("ب"));
                Assert.All(tabs.TabPages.Cast<TabPage>(), t => Assert.Equal(AppTheme.Card, t.BackColor));
            }
        }
    }
}
