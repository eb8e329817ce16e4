/*
 * Represents one expense row in a list, keyed in LiteDB by ExpensesID, and carries the command
 * that opens it. Selecting the item closes the master-detail menu and pushes an ExpensesPage onto
 * the detail navigation stack, passing this item as its third argument.
 */
using LiteDB;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZenreVo.Views;

namespace ZenreVo.Models
{
    public class ExpensesPageModel
    {
        [BsonId]
        public long ExpensesID { get; set; }
        public string ReasonTitle { get; set; }
        public string TotalAmount { get; set; }
        public DateTime? ExpenseDate { get; set; }
        public string StatusType { get; set; }

        /// <summary>
        /// A new Command is built on each read of this property.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get { return new Command(async s => {
                try
                {
                    // The main page must be a MasterDetailPage whose Detail is a NavigationPage,
                    // or the cast gives null and the next lines throw into the catch.
                    MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;

                    NavigationPage navigationPage = masterDetailPage.Detail as NavigationPage;

                    masterDetailPage.IsPresented = false;

                    await navigationPage.PushAsync(new ExpensesPage(null, null, this));
                }
                catch(Exception e)
                {

                }
            }); 
            }
        }
    }
}
