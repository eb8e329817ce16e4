using Xamarin.Forms;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    /// <summary>
    /// One planned route: its visits and its expenses, each on a tab.
    /// </summary>
    public class VisitScheduleTabbedPage : TabbedPage
    {
        public VisitScheduleTabbedPage(MyVisitsListModel myVisitsListModel)
        {
            Title = myVisitsListModel.RouteName;
            Children.Add(new ListOfVistsPage
            {
                BindingContext = new VisitScheduleViewModel(myVisitsListModel)
            });
            Children.Add(new ExpensesPage(myVisitsListModel, null, null));
        }
    }
}
