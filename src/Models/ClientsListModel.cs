/*
 * One row of the client list, with a command that opens that client's orders.
 */
using LiteDB;
using System;
using System.Windows.Input;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.Models
{
    public class ClientsListModel
    {
        [BsonId]
        public long Id { get; set; }
        public string Name { get; set; }
        public string ClientType { get; set; }
        public int ActiveOrders { get; set; }
        public bool? IsDirectClient { get; set; }

        public ICommand ItemSelectedCommand
        {
            get
            {
                // Each read of the property builds a new Command; when run, it hides the side
                // menu, disables its swipe gesture, then pushes ClientsOrdersTabbedPage for this
                // client.
                return new Command(async (s) =>
                {
                    try
                    {
                        // If the main page is not a MasterDetailPage, or its detail is not a
                        // NavigationPage, the null reference is caught below and nothing opens.
                        var mainPage = Application.Current.MainPage as MasterDetailPage;
                        var navPage = mainPage.Detail as NavigationPage;
                        mainPage.IsPresented = false;
                        mainPage.IsGestureEnabled = false;
                        await navPage.PushAsync(new ClientsOrdersTabbedPage(this));
                    }
                    catch (Exception)
                    { }
                });
            }
        }
    }
}
