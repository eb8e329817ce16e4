// SKELETON: placeholder so that src compiles; replaced by the real file.
using System.Collections.Generic;
using Xamarin.Forms;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    public partial class ClientsPage : ContentPage
    {
        public ClientsPage() { }
    }
}
