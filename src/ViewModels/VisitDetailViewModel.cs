/*
 * Backs the detail page of a field visit. For an open visit it gathers stock counts, orders
 * grouped by seller, discussed items, samples and gifts drawn from batches, minutes, photos and a
 * check-out time, and sends them as one check-out; for a completed visit it shows the recorded
 * check-out without the means to change it. The constructor picks the mode from CallingFrom and
 * starts GetProdutsList or GetCompletedVisitDetails, which fill the pick lists or the recorded
 * rows from the API or from LocalManager caches. Picker commands open SuggetionListPopup with this
 * view model, and the Selected... setters copy each choice into a label and may fetch stock or
 * batches. Add... commands check the inputs, append a row and reset the inputs. CheckOutCommand
 * copies the row collections into detailsViewModel and either posts it or, offline, queues it and
 * marks the cached visit completed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class VisitDetailViewModel : BindableViewModel
    {

        #region Variables
        #region Public Variables
        /// <summary>
        /// The check-out payload. Its lists start empty here. CheckOutCommand overwrites them from
        /// the bound row collections just before sending, and GetCompletedVisitDetails copies the
        /// recorded minutes, follow-up date, photos and time into it.
        /// </summary>
        public CheckOutVisitViewModel detailsViewModel;
        /// <summary>
        /// The user's own depots, read from the local store at the end of the constructor. For a
        /// direct client, GetProdutsList intersects them with the client's area and division pairs
        /// to build ClientAreaDepoList and the depot picker's choices.
        /// </summary>
        public List<AreaDepoModel> UserAreaDepoList;
        // The direct client's depots (the intersection built with the products), which each item filters by its division.
        public List<AreaDepoModel> ClientAreaDepoList;
        #endregion
        /// <summary>
        /// The visit status the page was opened with. MyVisitStatus.Completed switches the page to
        /// display only. At check-out, MyVisitStatus.PendingForCheckOut makes a late check-out time
        /// count from the route's start date instead of the check-in date.
        /// </summary>
        long CallingFrom;
        /// <summary>
        /// Scratch result of the remaining-count arithmetic in AddSampleProductsCommand and
        /// AddGiftCommand: the shown remaining count minus the entered quantity. A negative value
        /// refuses the row.
        /// </summary>
        public decimal remainingItem = 0;
        /// <summary>
        /// First stored user profile, read once in the constructor. Its Token and UserId go into
        /// the catalog, stock, batch and order calls and into each new order request.
        /// </summary>
        private UserModel userdata;
        #endregion

        #region Constructor

        /// <summary>
        /// Hex colour strings for the section toggles. STKColor fills an expanded section's band;
        /// BlueButtonColor fills an expanded header frame and colours a collapsed header's text.
        /// </summary>
        public string STKColor = "#f2f2f2";
        public string BlueButtonColor = "#0094DE";
        /// <summary>
        /// Builds empty row collections so bindings and the Add commands have lists to work on,
        /// collapses all seven sections, then branches on CallingFrom. The load methods it starts
        /// are async void, so the constructor can return before their data arrives; their results
        /// reach the view through property change notifications.
        /// </summary>
        public VisitDetailViewModel(VisitScheduleListModel visitScheduleListModel, long CallingFrom)
        {
            userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").FirstOrDefault();
            _visitScheduleListModel = visitScheduleListModel;
            this.CallingFrom = CallingFrom;
            ListOfPhotos = new List<UploadPhotosViewModel>();

            detailsViewModel = new CheckOutVisitViewModel();
            detailsViewModel.StockDetailsList = new List<StockDetailsViewModel>();
            detailsViewModel.OrderItemsList = new List<NewOrderRequestModel>();
            detailsViewModel.DiscussedItemList = new List<DiscussedItemViewModel>();
            detailsViewModel.SampleProductList = new List<SampleProductViewModel>();
            detailsViewModel.GiftsList = new List<GiftsViewModel>();
            detailsViewModel.UploadPhotos = new List<UploadPhotosViewModel>();
            // The chained assignment gives the bound minutes text and the payload's MOM the same
            // empty string. CheckOutCommand refuses to send while the text stays empty.
            detailsViewModel.MOM = MinutesOfMeetingsText = string.Empty;

            // The bound row collections start empty and not null. The Add commands test for null
            // or a zero count to choose between appending and replacing, and CheckOutCommand calls
            // ToList on each, so none of them may be left null.
            AddStockDetailsWithStockList = new ObservableCollection<StockDetailsViewModel>();
            AddedItemsList = new ObservableCollection<ItemViewModel>();
            OrderItemsList = new ObservableCollection<NewOrderRequestModel>();
            DiscussedItemsList = new ObservableCollection<DiscussedItemViewModel>();
            SampleProductSelectedList = new ObservableCollection<SampleProductViewModel>();
            GiftSelectedList = new ObservableCollection<GiftsViewModel>();
            CategoryList = new ObservableCollection<UploadPhotosViewModel>();
            // productOrderList must exist before the first order row, because AddItemAddCommand's
            // first-row branch calls Clear on it rather than creating a new list.
            productOrderList = new List<ProductOrder>();

            // Each section header starts collapsed: transparent band, white frame, text in
            // BlueButtonColor, arrow at 0 degrees and content hidden. The toggle commands switch
            // between this state and the expanded one.
            AddStockDetailsSTKBackgroundColor = Color.Transparent;
            AddStockDetailsFrameBackgroundColor = Color.White;
            AddStockDetailsTextColor = Color.FromHex(BlueButtonColor);
            AddStockDetailsArrowRotation = 0;
            IsAddStockDetailsVisible = false;

            AddItemsSTKBackgroundColor = Color.Transparent;
            AddItemsFrameBackgroundColor = Color.White;
            AddItemsFrameTextColor = Color.FromHex(BlueButtonColor);
            AddItemsArrowRotation = 0;
            IsAddItemsVisible = false;

            DiscussedItemSTKBackgroundColor = Color.Transparent;
            DiscussedItemFrameBackgroundColor = Color.White;
            DiscussedItemFrameTextColor = Color.FromHex(BlueButtonColor);
            DiscussedItemArrowRotation = 0;
            IsDiscussedItemsVisible = false;

            SampleProductsSTKBackgroundColor = Color.Transparent;
            SampleProductsFrameBackgroundColor = Color.White;
            SampleProductsFrameTextColor = Color.FromHex(BlueButtonColor);
            SampleProductArrowRotation = 0;
            IsSampleProductVisible = false;

            MinutesofMeetingSTKBackgroundColor = Color.Transparent;
            MinutesofMeetingFrameBackgroundColor = Color.White;
            MinutesofMeetingTextColor = Color.FromHex(BlueButtonColor);
            MinutesofMeetingArrowRotation = 0;
            IsMinutesofMeetingVisible = false;

            UploadPhotoSTKBackgroundColor = Color.Transparent;
            UploadPhotoFrameBackgroundColor = Color.White;
            UploadPhotoTextBackgroundColor = Color.FromHex(BlueButtonColor);
            UploadPhotosArrowRotation = 0;
            IsUploadPhotosVisible = false;

            GiftsSTKBackgroundColor = Color.Transparent;
            GiftsFrameBackgroundColor = Color.White;
            GiftsFrameTextColor = Color.FromHex(BlueButtonColor);
            GiftsArrowRotation = 0;
            IsGiftsVisible = false;

            // Completed visit: IsAddVisible is set false before any row is built, and the
            // selected-row lists are set visible until GetCompletedVisitDetails decides, per list,
            // between rows and the no-data flag.
            if (CallingFrom == MyVisitStatus.Completed)
            {
                IsAddVisible = false;
                IsAddStockDetailsSelectedListVisible = true;
                IsAddItemSelectedListVisible = true;
                IsDiscussedItemSelectedListVisible = true;
                IsSampleProductSelectedListVisible = true;
                IsGiftsSelectedListVisible = true;
                // GetCompletedVisitDetails copies IsAddVisible into every row it loads, so
                // IsAddVisible has to be false before this call.
                this.GetCompletedVisitDetails();
            }
            else
            {
                // Open visit: rows carry IsAddVisible true. The catalog load also decides whether
                // the depot picker or the plain quantity entry is shown.
                IsAddVisible = true;
                this.GetProdutsList();
                // A server date later than the route's end date means the visit is being closed
                // after its planned day, so late check-out is forced on and the end-time picker
                // enabled. Example: a route ending on day 3 with a server date on day 4 starts
                // late; a server date on day 3 does not.
                if (_visitScheduleListModel.ServerDateTime.HasValue)
                {
                    if (_visitScheduleListModel.ServerDateTime.Value.Date > _visitScheduleListModel.RouteToDate.Date)
                    {
                        LateCheckOutIcon = "BlueSelectedCheckBox.png";
                        IsEndTimeDisable = false;
                        IsEndTimeEnable = true;
                        IsLateCheckOut = true;
                    }
                    else
                    {
                        LateCheckOutIcon = "BlueUnSelectedCheckBox.png";
                        IsEndTimeDisable = true;
                        IsEndTimeEnable = false;
                        IsLateCheckOut = false;
                    }
                }
                else
                {
                    // With no server date known, late check-out starts off and LateCheckOutCommand
                    // simply toggles it.
                    LateCheckOutIcon = "BlueUnSelectedCheckBox.png";
                    IsEndTimeDisable = true;
                    IsEndTimeEnable = false;
                    IsLateCheckOut = false;
                }
            }
            // Technical visits hide the follow-up date picker; all other visits show it.
            IsFollowupDateVisible = visitScheduleListModel.IsTechnicalVisit ? false : true;
            // Copied into a new list, so later changes to UserAreaDepoList do not alter the list
            // LocalManager returned.
            UserAreaDepoList = new List<AreaDepoModel>(LocalManager<AreaDepoModel>.Instance.ReadListOfData("UserAreaDepoList"));
            // The follow-up date starts unset. CheckOutCommand sends it only when it is today or
            // later.
            FollowUpDate = null;
        }
        #endregion

        #region Private Back Field Variables
        /// <summary>
        /// Copied into the IsAddVisible of each row as the row is built or loaded. Rows of a
        /// completed visit therefore carry false and rows of an open visit carry true.
        /// </summary>
        public bool _isAddVisible = true;
        public bool _isFollowupDateVisible = true;
        public Color _placeHolderColor = Color.Gray;
        private ImageSource imgtoupload { get; set; }

        #endregion

        #region Public Properties
        public ContentView imagetoupload;

        /// <summary>
        /// Case-insensitive substring filter for a search box. It keeps the values whose
        /// lower-cased form contains the lower-cased text and sorts them with the default string
        /// order. Example: text "pa" over Paracetamol, Spa and Tab keeps Paracetamol and Spa, in
        /// that order.
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } = (text, values) =>
            values
                .Where(x => x.ToLower().Contains(text.ToLower()))
                .OrderBy(x => x)
                .ToList();

        /// <summary>
        /// Each row copies this value when it is created, so changing it later does not change rows
        /// that already exist.
        /// </summary>
        public bool IsAddVisible
        {
            get { return _isAddVisible; }
            set { _isAddVisible = value; OnPropertyChanged("IsAddVisible"); }
        }

        public bool IsFollowupDateVisible
        {
            get { return _isFollowupDateVisible; }
            set { _isFollowupDateVisible = value; OnPropertyChanged("IsFollowupDateVisible"); }
        }

        /// <summary>
        /// The photos picked or taken during this visit, held as local file paths and file names.
        /// CheckOutCommand reads each file and base64-encodes it. CategoryList holds a copy for the
        /// view.
        /// </summary>
        public List<UploadPhotosViewModel> listOfPhotos;
        public Color PlaceHolderColor
        {
            get { return _placeHolderColor; }
            set { _placeHolderColor = value; OnPropertyChanged("PlaceHolderColor"); }
        }
        public ContentView Imagetoupload
        {
            get { return imagetoupload; }
            set { 
                imagetoupload = value;
                OnPropertyChanged("Imagetoupload");
            }
        }
        /// <summary>
        /// Replacing the list raises ListOfPhotos; adding to it raises nothing, since it is a plain
        /// List. That is why the photo commands rebuild CategoryList after each add.
        /// </summary>
        public List<UploadPhotosViewModel> ListOfPhotos
        {
            get { return listOfPhotos; }
            set
            {
                listOfPhotos = value;
                OnPropertyChanged("ListOfPhotos");
            }
        }
        #endregion

        #region Public Commands

        /// <summary>
        /// Removes the tapped photo from both lists. CategoryList is built from the same
        /// UploadPhotosViewModel objects as ListOfPhotos, so one reference finds the photo in each.
        /// </summary>
        public ICommand RemoveImageFromUploadList =>
            new Command((s) =>
            {
                var item = s as UploadPhotosViewModel;
                ListOfPhotos.Remove(item);
                CategoryList.Remove(item);
            });
        /// <summary>
        /// Adds a photo from the gallery, at most five in all. The count is checked before the
        /// picker opens: with four photos one more is accepted, and with five the picker does not
        /// open and an alert is shown.
        /// </summary>
        public ICommand PickPhotoCommand => new Command(
        async (s) =>
        {
            if (ListOfPhotos.Count < 5)
            {
                // Pick support is checked on each use; when it is missing, the command stops after
                // the alert.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }
                // PhotoSize Medium has the media plugin scale the picked image down.
                var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                });

                // A null file means the user left the picker without choosing, and nothing
                // changes.
                if (file == null)
                    return;
                
                string filePath = file.Path;
                
                string fileName = System.IO.Path.GetFileName(filePath);



                // Duplicates are detected by file name alone, so two images with the same name
                // from different folders count as the same image and the second is refused.
                var imageFound = ListOfPhotos.Where(d => d.ImageFileName == fileName).FirstOrDefault();
                if (imageFound != null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Image already addded to list. Please add another image", "OK");
                }
                else
                {
                    ListOfPhotos.Add(new UploadPhotosViewModel()
                    {
                        Image = filePath,
                        ImageFileName = fileName,
                        IsAddVisible = IsAddVisible
                    });
                }

                // CategoryList is replaced by a fresh copy of ListOfPhotos, which raises its
                // change notification so the bound view redraws. This happens even when the image
                // was refused as a duplicate.
                CategoryList = new ObservableCollection<UploadPhotosViewModel>(ListOfPhotos);

            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "Maximum 5 photos can be uploaded", "OK");
            }

        });

        /// <summary>
        /// Takes a photo with the rear camera under the same five-photo limit as PickPhotoCommand.
        /// There is no duplicate-name check here.
        /// </summary>
        public ICommand TakePhotoCommand => new Command(
            async (s) =>
            {
                if (ListOfPhotos.Count < 5)
                {
                    // Both camera availability and capture support must hold before the camera
                    // opens.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                        return;
                    }

                    // SaveToAlbum also stores the capture in the device album under the given
                    // directory name. PhotoSize MaxWidthHeight with MaxWidthHeight 2000 limits the
                    // longer side to 2000 pixels, and CompressionQuality 75 sets the compression.
                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Directory = "Wellalor's CRM",
                        SaveToAlbum = true,
                        CompressionQuality = 75,
                        CustomPhotoSize = 50,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 2000,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                    });

                    if (file == null)
                        return;
                    
                    // The saved file path is shown to the user before the photo is listed.
                    await Application.Current.MainPage.DisplayAlert("File Location", file.Path, "OK");

                    string filePath = file.Path;
                    string fileName = System.IO.Path.GetFileName(filePath);

                    ListOfPhotos.Add(new UploadPhotosViewModel()
                    {
                        Image = filePath,
                        ImageFileName = fileName,
                        IsAddVisible = IsAddVisible
                    });
                    // Rebuilt as in PickPhotoCommand so the bound photo list redraws.
                    CategoryList = new ObservableCollection<UploadPhotosViewModel>(ListOfPhotos);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Maximum 5 photos can be uploaded", "OK");
                }

            }
        );



        /// <summary>
        /// Bound state of the stock-details section header: band colour, frame colour, text colour,
        /// arrow angle and content visibility. The six other sections use the same five-property
        /// pattern.
        /// </summary>
        private Color addStockDetailsSTKBackgroundColor;
        public Color AddStockDetailsSTKBackgroundColor
        {
            get { return addStockDetailsSTKBackgroundColor; }
            set { addStockDetailsSTKBackgroundColor = value; OnPropertyChanged("AddStockDetailsSTKBackgroundColor"); }
        }
        private Color addStockDetailsFrameBackgroundColor;
        public Color AddStockDetailsFrameBackgroundColor
        {
            get { return addStockDetailsFrameBackgroundColor; }
            set { addStockDetailsFrameBackgroundColor = value; OnPropertyChanged("AddStockDetailsFrameBackgroundColor"); }
        }
        private Color addStockDetailsTextColor;
        public Color AddStockDetailsTextColor
        {
            get { return addStockDetailsTextColor; }
            set { addStockDetailsTextColor = value; OnPropertyChanged("AddStockDetailsTextColor"); }
        }
        private int addStockDetailsArrowRotation;
        public int AddStockDetailsArrowRotation
        {
            get { return addStockDetailsArrowRotation; }
            set { addStockDetailsArrowRotation = value; OnPropertyChanged("AddStockDetailsArrowRotation"); }
        }
        private bool isAddStockDetailsVisible;
        public bool IsAddStockDetailsVisible
        {
            get { return isAddStockDetailsVisible; }
            set { isAddStockDetailsVisible = value; OnPropertyChanged("IsAddStockDetailsVisible"); }
        }
        /// <summary>
        /// Toggles the stock-details section. Going from collapsed to expanded sets the band from
        /// STKColor, the frame from BlueButtonColor, white text and an arrow turned 180 degrees;
        /// going back restores the constructor's collapsed state. IsAddStockDetailsVisible decides
        /// the branch and is flipped with the rest.
        /// </summary>
        public ICommand AddStockDetailsCommand => new Command(
        (s) =>
        {
            if (!IsAddStockDetailsVisible)
            {
                AddStockDetailsSTKBackgroundColor = Color.FromHex(STKColor);
                AddStockDetailsFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                AddStockDetailsTextColor = Color.White;
                AddStockDetailsArrowRotation = 180;
                IsAddStockDetailsVisible = true;
            }
            else
            {
                AddStockDetailsSTKBackgroundColor = Color.Transparent;
                AddStockDetailsFrameBackgroundColor = Color.White;
                AddStockDetailsTextColor = Color.FromHex(BlueButtonColor);
                AddStockDetailsArrowRotation = 0;
                IsAddStockDetailsVisible = false;
            }

        });
        private Color addItemsSTKBackgroundColor;
        public Color AddItemsSTKBackgroundColor
        {
            get { return addItemsSTKBackgroundColor; }
            set { addItemsSTKBackgroundColor = value; OnPropertyChanged("AddItemsSTKBackgroundColor"); }
        }
        private Color addItemsFrameBackgroundColor;
        public Color AddItemsFrameBackgroundColor
        {
            get { return addItemsFrameBackgroundColor; }
            set { addItemsFrameBackgroundColor = value; OnPropertyChanged("AddItemsFrameBackgroundColor"); }
        }
        private Color addItemsFrameTextColor;
        public Color AddItemsFrameTextColor
        {
            get { return addItemsFrameTextColor; }
            set { addItemsFrameTextColor = value; OnPropertyChanged("AddItemsFrameTextColor"); }
        }

        private int addItemsArrowRotation;
        public int AddItemsArrowRotation
        {
            get { return addItemsArrowRotation; }
            set { addItemsArrowRotation = value; OnPropertyChanged("AddItemsArrowRotation"); }
        }
        private bool isAddItemsVisible;
        public bool IsAddItemsVisible
        {
            get { return isAddItemsVisible; }
            set { isAddItemsVisible = value; OnPropertyChanged("IsAddItemsVisible"); }
        }
        /// <summary>
        /// The same expand and collapse toggle as AddStockDetailsCommand, for the order section.
        /// </summary>
        public ICommand AddItemsCommand => new Command(
        (s) =>
        {
            if (!IsAddItemsVisible)
            {
                AddItemsSTKBackgroundColor = Color.FromHex(STKColor);
                AddItemsFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                AddItemsFrameTextColor = Color.White;
                AddItemsArrowRotation = 180;
                IsAddItemsVisible = true;
            }
            else
            {
                AddItemsSTKBackgroundColor = Color.Transparent;
                AddItemsFrameBackgroundColor = Color.White;
                AddItemsFrameTextColor = Color.FromHex(BlueButtonColor);
                AddItemsArrowRotation = 0;
                IsAddItemsVisible = false;
            }

        });

        private Color discussedItemSTKBackgroundColor;
        public Color DiscussedItemSTKBackgroundColor
        {
            get { return discussedItemSTKBackgroundColor; }
            set { discussedItemSTKBackgroundColor = value; OnPropertyChanged("DiscussedItemSTKBackgroundColor"); }
        }
        private Color discussedItemFrameBackgroundColor;
        public Color DiscussedItemFrameBackgroundColor
        {
            get { return discussedItemFrameBackgroundColor; }
            set { discussedItemFrameBackgroundColor = value; OnPropertyChanged("DiscussedItemFrameBackgroundColor"); }
        }
        private Color discussedItemFrameTextColor;
        public Color DiscussedItemFrameTextColor
        {
            get { return discussedItemFrameTextColor; }
            set { discussedItemFrameTextColor = value; OnPropertyChanged("DiscussedItemFrameTextColor"); }
        }
        private int discussedItemArrowRotation;
        public int DiscussedItemArrowRotation
        {
            get { return discussedItemArrowRotation; }
            set { discussedItemArrowRotation = value; OnPropertyChanged("DiscussedItemArrowRotation"); }
        }
        private bool isDiscussedItemsVisible;
        public bool IsDiscussedItemsVisible
        {
            get { return isDiscussedItemsVisible; }
            set { isDiscussedItemsVisible = value; OnPropertyChanged("IsDiscussedItemsVisible"); }
        }
        /// <summary>
        /// The same toggle, for the discussed-items section.
        /// </summary>
        public ICommand DiscussedItemCommand => new Command(
        (s) =>
        {
            if (!IsDiscussedItemsVisible)
            {
                DiscussedItemSTKBackgroundColor = Color.FromHex(STKColor);
                DiscussedItemFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                DiscussedItemFrameTextColor = Color.White;
                DiscussedItemArrowRotation = 180;
                IsDiscussedItemsVisible = true;
            }
            else
            {
                DiscussedItemSTKBackgroundColor = Color.Transparent;
                DiscussedItemFrameBackgroundColor = Color.White;
                DiscussedItemFrameTextColor = Color.FromHex(BlueButtonColor);
                DiscussedItemArrowRotation = 0;
                IsDiscussedItemsVisible = false;
            }

        });

        private Color sampleProductsSTKBackgroundColor;
        public Color SampleProductsSTKBackgroundColor
        {
            get { return sampleProductsSTKBackgroundColor; }
            set { sampleProductsSTKBackgroundColor = value; OnPropertyChanged("SampleProductsSTKBackgroundColor"); }
        }
        private Color sampleProductsFrameBackgroundColor;
        public Color SampleProductsFrameBackgroundColor
        {
            get { return sampleProductsFrameBackgroundColor; }
            set { sampleProductsFrameBackgroundColor = value; OnPropertyChanged("SampleProductsFrameBackgroundColor"); }
        }
        private Color sampleProductsFrameTextColor;
        public Color SampleProductsFrameTextColor
        {
            get { return sampleProductsFrameTextColor; }
            set { sampleProductsFrameTextColor = value; OnPropertyChanged("SampleProductsFrameTextColor"); }
        }
        private int sampleProductArrowRotation;
        public int SampleProductArrowRotation
        {
            get { return sampleProductArrowRotation; }
            set { sampleProductArrowRotation = value; OnPropertyChanged("SampleProductArrowRotation"); }
        }
        private bool isSampleProductVisible;
        public bool IsSampleProductVisible
        {
            get { return isSampleProductVisible; }
            set { isSampleProductVisible = value; OnPropertyChanged("IsSampleProductVisible"); }
        }
        /// <summary>
        /// The same toggle, for the sample-products section.
        /// </summary>
        public ICommand SampleProductCommand => new Command(
        (s) =>
        {
            if (!IsSampleProductVisible)
            {
                SampleProductsSTKBackgroundColor = Color.FromHex(STKColor);
                SampleProductsFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                SampleProductsFrameTextColor = Color.White;
                SampleProductArrowRotation = 180;
                IsSampleProductVisible = true;
            }
            else
            {
                SampleProductsSTKBackgroundColor = Color.Transparent;
                SampleProductsFrameBackgroundColor = Color.White;
                SampleProductsFrameTextColor = Color.FromHex(BlueButtonColor);
                SampleProductArrowRotation = 0;
                IsSampleProductVisible = false;
            }

        });
        private Color minutesofMeetingSTKBackgroundColor;
        public Color MinutesofMeetingSTKBackgroundColor
        {
            get { return minutesofMeetingSTKBackgroundColor; }
            set { minutesofMeetingSTKBackgroundColor = value; OnPropertyChanged("MinutesofMeetingSTKBackgroundColor"); }
        }
        private Color minutesofMeetingFrameBackgroundColor;
        public Color MinutesofMeetingFrameBackgroundColor
        {
            get { return minutesofMeetingFrameBackgroundColor; }
            set { minutesofMeetingFrameBackgroundColor = value; OnPropertyChanged("MinutesofMeetingFrameBackgroundColor"); }
        }
        private Color minutesofMeetingTextColor;
        public Color MinutesofMeetingTextColor
        {
            get { return minutesofMeetingTextColor; }
            set { minutesofMeetingTextColor = value; OnPropertyChanged("MinutesofMeetingTextColor"); }
        }
        private int minutesofMeetingArrowRotation;
        public int MinutesofMeetingArrowRotation
        {
            get { return minutesofMeetingArrowRotation; }
            set { minutesofMeetingArrowRotation = value; OnPropertyChanged("MinutesofMeetingArrowRotation"); }
        }
        private bool isMinutesofMeetingVisible;
        public bool IsMinutesofMeetingVisible
        {
            get { return isMinutesofMeetingVisible; }
            set { isMinutesofMeetingVisible = value; OnPropertyChanged("IsMinutesofMeetingVisible"); }
        }
        /// <summary>
        /// The same toggle, for the minutes-of-meeting section.
        /// </summary>
        public ICommand MinutesofMeetingCommand => new Command(
        (s) =>
        {
            if (!IsMinutesofMeetingVisible)
            {
                MinutesofMeetingSTKBackgroundColor = Color.FromHex(STKColor);
                MinutesofMeetingFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                MinutesofMeetingTextColor = Color.White;
                MinutesofMeetingArrowRotation = 180;
                IsMinutesofMeetingVisible = true;
            }
            else
            {
                MinutesofMeetingSTKBackgroundColor = Color.Transparent;
                MinutesofMeetingFrameBackgroundColor = Color.White;
                MinutesofMeetingTextColor = Color.FromHex(BlueButtonColor);
                MinutesofMeetingArrowRotation = 0;
                IsMinutesofMeetingVisible = false;
            }

        });

        private Color giftsSTKBackgroundColor;
        public Color GiftsSTKBackgroundColor
        {
            get { return giftsSTKBackgroundColor; }
            set { giftsSTKBackgroundColor = value; OnPropertyChanged("GiftsSTKBackgroundColor"); }
        }
        private Color giftsFrameBackgroundColor;
        public Color GiftsFrameBackgroundColor
        {
            get { return giftsFrameBackgroundColor; }
            set { giftsFrameBackgroundColor = value; OnPropertyChanged("GiftsFrameBackgroundColor"); }
        }
        private Color giftsFrameTextColor;
        public Color GiftsFrameTextColor
        {
            get { return giftsFrameTextColor; }
            set { giftsFrameTextColor = value; OnPropertyChanged("GiftsFrameTextColor"); }
        }

        private int giftsArrowRotation;
        public int GiftsArrowRotation
        {
            get { return giftsArrowRotation; }
            set { giftsArrowRotation = value; OnPropertyChanged("GiftsArrowRotation"); }
        }
        private bool isGiftsVisible;
        public bool IsGiftsVisible
        {
            get { return isGiftsVisible; }
            set { isGiftsVisible = value; OnPropertyChanged("IsGiftsVisible"); }
        }
        /// <summary>
        /// The same toggle, for the gifts section.
        /// </summary>
        public ICommand GiftsCommand => new Command(
        (s) =>
        {
            if (!IsGiftsVisible)
            {
                GiftsSTKBackgroundColor = Color.FromHex(STKColor);
                GiftsFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                GiftsFrameTextColor = Color.White;
                GiftsArrowRotation = 180;
                IsGiftsVisible = true;
            }
            else
            {
                GiftsSTKBackgroundColor = Color.Transparent;
                GiftsFrameBackgroundColor = Color.White;
                GiftsFrameTextColor = Color.FromHex(BlueButtonColor);
                GiftsArrowRotation = 0;
                IsGiftsVisible = false;
            }

        });
        private Color uploadPhotoSTKBackgroundColor;
        public Color UploadPhotoSTKBackgroundColor
        {
            get { return uploadPhotoSTKBackgroundColor; }
            set { uploadPhotoSTKBackgroundColor = value; OnPropertyChanged("UploadPhotoSTKBackgroundColor"); }
        }
        private Color uploadPhotoFrameBackgroundColor;
        public Color UploadPhotoFrameBackgroundColor
        {
            get { return uploadPhotoFrameBackgroundColor; }
            set { uploadPhotoFrameBackgroundColor = value; OnPropertyChanged("UploadPhotoFrameBackgroundColor"); }
        }
        private Color uploadPhotoTextBackgroundColor;
        public Color UploadPhotoTextBackgroundColor
        {
            get { return uploadPhotoTextBackgroundColor; }
            set { uploadPhotoTextBackgroundColor = value; OnPropertyChanged("UploadPhotoTextBackgroundColor"); }
        }
        private int uploadPhotosArrowRotation;
        public int UploadPhotosArrowRotation
        {
            get { return uploadPhotosArrowRotation; }
            set { uploadPhotosArrowRotation = value; OnPropertyChanged("UploadPhotosArrowRotation"); }
        }
        private bool isUploadPhotosVisible;
        public bool IsUploadPhotosVisible
        {
            get { return isUploadPhotosVisible; }
            set { isUploadPhotosVisible = value; OnPropertyChanged("IsUploadPhotosVisible"); }
        }
        /// <summary>
        /// The same toggle, for the photo section.
        /// </summary>
        public ICommand UploadPhotosCommand => new Command(
        (s) =>
        {
            if (!IsUploadPhotosVisible)
            {
                UploadPhotoSTKBackgroundColor = Color.FromHex(STKColor);
                UploadPhotoFrameBackgroundColor = Color.FromHex(BlueButtonColor);
                UploadPhotoTextBackgroundColor = Color.White;
                UploadPhotosArrowRotation = 180;
                IsUploadPhotosVisible = true;
            }
            else
            {
                UploadPhotoSTKBackgroundColor = Color.Transparent;
                UploadPhotoFrameBackgroundColor = Color.White;
                UploadPhotoTextBackgroundColor = Color.FromHex(BlueButtonColor);
                UploadPhotosArrowRotation = 0;
                IsUploadPhotosVisible = false;
            }

        });

        /// <summary>
        /// The photo list the view binds to. In an open visit it mirrors ListOfPhotos after each
        /// add; for a completed visit it holds the recorded photos from the server or from the
        /// offline queue.
        /// </summary>
        private ObservableCollection<UploadPhotosViewModel> categoryList;
        public ObservableCollection<UploadPhotosViewModel> CategoryList
        {
            get { return categoryList; }
            set
            {
                categoryList = value;
                OnPropertyChanged("CategoryList");
            }
        }

        #endregion




        /// <summary>
        /// Set only by GetCompletedVisitDetails, true when the completed visit recorded no photos.
        /// </summary>
        private bool _isNoDataFoundCategoryList;
        public bool IsNoDataFoundCategoryList
        {
            get
            {
                return _isNoDataFoundCategoryList;
            }
            set
            {
                _isNoDataFoundCategoryList = value;
                OnPropertyChanged("IsNoDataFoundCategoryList");
            }
        }
        UploadPhotosViewModel categorySelected;
        public UploadPhotosViewModel CategorySelected
        {
            get { return categorySelected; }
            set
            {
                categorySelected = value;
                OnPropertyChanged("CategorySelected");
            }
        }
        /// <summary>
        /// The product chosen for a stock row. A non-null choice copies its Text into
        /// StockNameForAddStockDetails; clearing it to null leaves that label as it is.
        /// </summary>
        public ProductListModel selectedProduct;
        public ProductListModel SelectedProduct
        {
            get
            {
                return selectedProduct;
            }
            set
            {
                if (value != null)
                {
                    StockNameForAddStockDetails = value.Text;
                }

                selectedProduct = value;
                OnPropertyChanged("SelectedProduct");
            }
        }
        /// <summary>
        /// Placeholder label of the stock product picker, restored after each stock row is added.
        /// </summary>
        public string stockNameForAddStockDetails = "Select item";
        /// <summary>
        /// Raw stock text from the entry. It stays a string until AddStockDetailsAddCommand has
        /// checked that it parses as a decimal.
        /// </summary>
        public string addStock;
        public string AddStock
        {
            get { return addStock; }
            set
            {
                addStock = value;
                OnPropertyChanged("AddStock");
            }
        }
        /// <summary>
        /// Opens the suggestion popup for the stock product. Every picker command passes this view
        /// model and a run of boolean flags, each picker setting a different position; this one
        /// sets the first.
        /// </summary>
        public ICommand OpenStockPopUpCommand => new Command(
         async (s) =>
         {
             await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, true));
         });
        /// <summary>
        /// Label of the stock product picker: the product's Text once chosen, "Select item" after
        /// an add.
        /// </summary>
        public string StockNameForAddStockDetails
        {
            get { return stockNameForAddStockDetails; }
            set
            {
                stockNameForAddStockDetails = value;
                OnPropertyChanged("StockNameForAddStockDetails");
            }
        }


        /// <summary>
        /// Products offered for stock rows, filled by GetProdutsList from the catalog's
        /// ProductList. As an auto-property it raises no change notification when replaced.
        /// </summary>
        public ObservableCollection<ProductListModel> AddStockDetailsList { get; set; }
        bool isAddStockDetailsSelectedListVisible;
        private bool _isNoDataFoundAddStock;
        public bool IsAddStockDetailsSelectedListVisible
        {
            get
            {
                return isAddStockDetailsSelectedListVisible;
            }
            set
            {
                isAddStockDetailsSelectedListVisible = value;
                OnPropertyChanged("IsAddStockDetailsSelectedListVisible");
            }
        }
        /// <summary>
        /// Set only by GetCompletedVisitDetails, true when the completed visit recorded no stock
        /// rows.
        /// </summary>
        public bool IsNoDataFoundAddStock
        {
            get
            {
                return _isNoDataFoundAddStock;
            }
            set
            {
                _isNoDataFoundAddStock = value;
                OnPropertyChanged("IsNoDataFoundAddStock");
            }
        }
        /// <summary>
        /// Pixel height of the stock rows list: 50 per row plus a fixed 74. Example: three rows
        /// give 3 * 50 + 74 = 224.
        /// </summary>
        private int addStockDetailsListHeight;
        public int AddStockDetailsListHeight
        {
            get { return addStockDetailsListHeight; }
            set { addStockDetailsListHeight = value; OnPropertyChanged("AddStockDetailsListHeight"); }
        }


        /// <summary>
        /// Stock rows of this visit, each with a product, its name and a decimal stock. They are
        /// sent as StockDetailsList and, for a completed visit, loaded back from the record.
        /// </summary>
        public ObservableCollection<StockDetailsViewModel> addStockDetailsWithStockList;
        public ObservableCollection<StockDetailsViewModel> AddStockDetailsWithStockList
        {
            get { return addStockDetailsWithStockList; }
            set { addStockDetailsWithStockList = value; OnPropertyChanged("AddStockDetailsWithStockList"); }
        }
        /// <summary>
        /// Removes a tapped stock row, then recomputes the height and visibility. The second test
        /// hides the list at zero height once no rows remain; for example, removing the only row
        /// sets the height to 0 rather than 74.
        /// </summary>
        public ICommand OnRemoveStockFromListTapped => new Command(
             s =>
            {
                var item = s as StockDetailsViewModel;
                if (AddStockDetailsWithStockList != null && AddStockDetailsWithStockList.Count > 0)
                {
                    if (AddStockDetailsWithStockList.Contains(item))
                    {
                        AddStockDetailsWithStockList.Remove(item);
                    }
                    AddStockDetailsListHeight = AddStockDetailsWithStockList.Count * 50 + 74;
                    IsAddStockDetailsSelectedListVisible = true;
                }
                if (AddStockDetailsWithStockList == null || AddStockDetailsWithStockList.Count == 0)
                {
                    AddStockDetailsListHeight = 0;
                    IsAddStockDetailsSelectedListVisible = false;
                }
            });

        /// <summary>
        /// Adds one stock row from the chosen product and the entered stock. A product already
        /// listed is refused by ProductId. The first row replaces the whole collection instead of
        /// appending to it, which raises AddStockDetailsWithStockList's change notification.
        /// </summary>
        public ICommand AddStockDetailsAddCommand => new Command(
            async (s) =>
            {
                // A product and its stock must be given. The stock text goes through
                // Convert.ToDecimal, so non-numeric text is refused first.
                if (string.IsNullOrEmpty(AddStock) || SelectedProduct == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "Ok");
                    return;
                }
                if (!decimal.TryParse(AddStock, out _))
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Stock should be a number", "Ok");
                    return;
                }
                if (AddStockDetailsWithStockList != null && AddStockDetailsWithStockList.Count > 0)
                {
                    // Rows are unique by ProductId: the lookup runs before the add, and a match
                    // only shows an alert.
                    var checkiflistcontainsitem = AddStockDetailsWithStockList.Where(d => d.ProductId == SelectedProduct.Value).FirstOrDefault();
                    if (checkiflistcontainsitem == null)
                    {
                        AddStockDetailsWithStockList.Add(new StockDetailsViewModel
                        {
                            ProductId = selectedProduct.Value,
                            ProductName = selectedProduct.Text,
                            IsAddVisible = IsAddVisible,
                            Stock = Convert.ToDecimal(AddStock)
                        });
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Product already added", "Ok");
                    }

                }
                else
                {
                    AddStockDetailsWithStockList = new ObservableCollection<StockDetailsViewModel>()
                    {
                        new StockDetailsViewModel
                        {
                            ProductId = SelectedProduct.Value,
                            IsAddVisible = IsAddVisible,
                            ProductName = selectedProduct.Text,
                            Stock = Convert.ToDecimal(AddStock)
                        }
                    };
                }
                // In every branch, a refused duplicate included, the height is recomputed and the
                // inputs are cleared.
                AddStockDetailsListHeight = AddStockDetailsWithStockList.Count * 50 + 74;
                IsAddStockDetailsSelectedListVisible = true;
                // Clearing SelectedProduct leaves its label unchanged, hence the explicit label
                // reset that follows.
                SelectedProduct = null;
                AddStock = string.Empty;
                StockNameForAddStockDetails = "Select item";
            });
        #region Add Items - Bindings

        /// <summary>
        /// Once a seller flagged IsWellalor is chosen, the seller popup no longer opens and that
        /// seller cannot be changed.
        /// </summary>
        public ICommand OpenSellerPopUpCommand => new Command(
           async (s) =>
           {
               if (SelectedSellerNameForAddItem != null)
               {
                   // When IsWellalor holds null, Convert.ToBoolean yields false and the seller
                   // popup opens as for any other seller.
                   if (!Convert.ToBoolean(SelectedSellerNameForAddItem.IsWellalor))
                   {
                       await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, true));
                   }
               }
               else
               {
                   await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, true));
               }
           });

        /// <summary>
        /// A product can be chosen only after a seller, because the seller stock lookup started by
        /// SelectedItemForAddItem reads SelectedSellerNameForAddItem. This picker sets flag
        /// position three.
        /// </summary>
        public ICommand OpenSelectItemPopUpCommand => new Command(
           async (s) =>
           {
               if (SelectedSellerNameForAddItem != null)
               {
                   await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, true));
               }
               else
               {
                   await Application.Current.MainPage.DisplayAlert("Alert", "Please select Seller first", "Ok");
               }

           });
        /// <summary>
        /// A depot needs a chosen product first: the depot choices are filtered by the product's
        /// division, and GetDepotStock reads the product's Value. This picker sets flag position
        /// four.
        /// </summary>
        public ICommand OpenSelectDepotPopUpCommand => new Command(
         async (s) =>
         {
             if (SelectedItemForAddItem != null)
             {
                 await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, true));
             }
             else
             {
                 await Application.Current.MainPage.DisplayAlert("Alert", "Please select Product first", "Ok");
             }

         });
        /// <summary>
        /// Depots offered in the depot picker. GetProdutsList sets it to the full intersection of
        /// user and client depots, and choosing a product narrows it to that product's division. As
        /// an auto-property, replacing it raises no change notification.
        /// </summary>
        public ObservableCollection<AreaDepoModel> AreaDepoIntersectedList { get; set; }
        public SellerListModel selectedSellerNameForAddItem;
        /// <summary>
        /// Choosing a seller takes its Text as the seller label and clears the product, whose
        /// setter in turn clears the depot. The product is cleared before the new seller is stored.
        /// A null value only clears the field.
        /// </summary>
        public SellerListModel SelectedSellerNameForAddItem
        {
            get
            {
                return selectedSellerNameForAddItem;
            }
            set
            {
                if (value != null)
                {
                    SellerNameForAddItemDetails = value.Text;
                    SelectedItemForAddItem = null;
                }
                selectedSellerNameForAddItem = value;
                OnPropertyChanged("SelectedSellerNameForAddItem");
            }
        }
        public ProductListModel selectedItemForAddItem;
        /// <summary>
        /// Choosing a product sets its label, narrows the depot choices and, for an online
        /// non-direct client, fetches this seller's stock of the product. The depot is cleared in
        /// every case, including a null value.
        /// </summary>
        public ProductListModel SelectedItemForAddItem
        {
            get
            {
                return selectedItemForAddItem;
            }
            set
            {
                if (value != null)
                {
                    SelectItemNameForAddItemDetails = value.Text;

                    // The depot choices are the client's depots of this item's division.
                    if (ClientAreaDepoList != null)
                    {
                        AreaDepoIntersectedList = new ObservableCollection<AreaDepoModel>(ClientAreaDepoList.Where(s => s.DivisionId == value.DivisionId));
                    }
                    // Direct clients skip the seller lookup; they pick a depot, whose stock
                    // GetDepotStock fetches instead. Offline no lookup is made and
                    // SellerStockForAddItem keeps its last text.
                    if (Settings.Instance.IsInternetAvailable() && !Convert.ToBoolean(_visitScheduleListModel.IsDirectClient))
                    {
                        // GetSellerStock is async void: this setter does not wait, and the stock
                        // label changes when the call returns.
                        GetSellerStock(value.Value);
                    }
                }
                SelectedItemForDepo = null;
                selectedItemForAddItem = value;
                OnPropertyChanged("SelectedItemForAddItem");
            }
        }
        public AreaDepoModel _selectedItemForDepo;
        /// <summary>
        /// Choosing a depot shows its DepoCode and, online, fetches that depot's stock of the
        /// current product. A null value only clears the field.
        /// </summary>
        public AreaDepoModel SelectedItemForDepo
        {
            get
            {
                return _selectedItemForDepo;
            }
            set
            {
                if (value != null)
                {
                    SelectItemNameForDepot = value.DepoCode;
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        GetDepotStock(value.DepotId);
                    }
                }
                _selectedItemForDepo = value;
                OnPropertyChanged("SelectedItemForDepo");
            }
        }

        public string sellerNameForAddItemDetails = "Enter seller name";
        public string SellerNameForAddItemDetails
        {
            get { return sellerNameForAddItemDetails; }
            set
            {
                sellerNameForAddItemDetails = value;
                OnPropertyChanged("SellerNameForAddItemDetails");
            }
        }

        public string selectItemNameForAddItemDetails = "Select item";
        public string SelectItemNameForAddItemDetails
        {
            get { return selectItemNameForAddItemDetails; }
            set
            {
                selectItemNameForAddItemDetails = value;
                OnPropertyChanged("SelectItemNameForAddItemDetails");
            }
        }

        /// <summary>
        /// Depot picker label; it holds the chosen depot's DepoCode and is reset after each order
        /// row.
        /// </summary>
        public string _selectItemNameForDepo = "Select depot";
        public string SelectItemNameForDepot
        {
            get { return _selectItemNameForDepo; }
            set
            {
                _selectItemNameForDepo = value;
                OnPropertyChanged("SelectItemNameForDepot");
            }
        }
        /// <summary>
        /// Quantity text of an order row. AddItemAddCommand accepts only text that parses as a
        /// long.
        /// </summary>
        public string quantityForAddItem;
        public string QuantityForAddItem
        {
            get { return quantityForAddItem; }
            set
            {
                quantityForAddItem = value;
                OnPropertyChanged("QuantityForAddItem");
            }
        }
        /// <summary>
        /// Stock labels start at "0" and are reset to "0" after each order row. The seller and
        /// depot lookups replace them with the response's Data as text.
        /// </summary>
        public string sellerStockForAddItem = "0";
        public string SellerStockForAddItem
        {
            get { return sellerStockForAddItem; }
            set
            {
                sellerStockForAddItem = value;
                OnPropertyChanged("SellerStockForAddItem");
            }
        }
        public string depotStockForAddItem = "0";
        public string DepotStockForAddItem
        {
            get { return depotStockForAddItem; }
            set
            {
                depotStockForAddItem = value;
                OnPropertyChanged("DepotStockForAddItem");
            }
        }
        /// <summary>
        /// Order comment text. It becomes a request's Comment only when that seller's first row is
        /// added, and it is cleared after every row.
        /// </summary>
        public string commentForAddItem;
        public string CommentForAddItem
        {
            get { return commentForAddItem; }
            set
            {
                commentForAddItem = value;
                OnPropertyChanged("CommentForAddItem");
            }
        }
        /// <summary>
        /// Requested delivery date, copied into a seller's order request only when that seller's
        /// first row is added.
        /// </summary>
        public DateTime? _expectedDeliveryDate;
        public DateTime? ExpectedDeliveryDate
        {
            get { return _expectedDeliveryDate; }
            set
            {
                _expectedDeliveryDate = value;
                OnPropertyChanged("ExpectedDeliveryDate");
            }
        }

        /// <summary>
        /// Earliest date the delivery picker allows: the date on which this view model was built.
        /// It is not refreshed later.
        /// </summary>
        public DateTime _minimumExpectedDeliveryDate = DateTime.Now.Date;
        public DateTime MinimumExpectedDeliveryDate
        {
            get { return _minimumExpectedDeliveryDate; }
            set
            {
                _minimumExpectedDeliveryDate = value;
                OnPropertyChanged("MinimumExpectedDeliveryDate");
            }
        }

        /// <summary>
        /// Sellers and products for the order section, filled by GetProdutsList. The products come
        /// from the same catalog ProductList as the stock section but sit in a separate collection.
        /// </summary>
        public ObservableCollection<SellerListModel> SellerNameListForAddItems { get; set; }
        public ObservableCollection<ProductListModel> ItemsListForAddItems { get; set; }
        /// <summary>
        /// The Details list of the most recently created order request. It is the same list object
        /// as that request's Details, so adding to it adds to the request.
        /// </summary>
        public List<ProductOrder> productOrderList { get; set; }
        /// <summary>
        /// Display rows of the order section, one per product and seller, with decimal quantities.
        /// OrderItemsList holds the same lines grouped by seller.
        /// </summary>
        public ObservableCollection<ItemViewModel> addedItemsList;
        public ObservableCollection<ItemViewModel> AddedItemsList
        {
            get { return addedItemsList; }
            set { addedItemsList = value; OnPropertyChanged("AddedItemsList"); }
        }

        /// <summary>
        /// Order requests, one NewOrderRequestModel per seller, each with its ProductOrder lines in
        /// Details. CheckOutCommand sends these as the orders.
        /// </summary>
        public ObservableCollection<NewOrderRequestModel> _orderItemsList;
        public ObservableCollection<NewOrderRequestModel> OrderItemsList
        {
            get { return _orderItemsList; }
            set { _orderItemsList = value; OnPropertyChanged("OrderItemsList"); }
        }
        private bool isAddItemSelectedListVisible;
        private bool _isNoDataFoundAddItem;
        /// <summary>
        /// Depot picker versus plain quantity entry: GetProdutsList shows the depot for direct
        /// clients and the plain quantity for all others. The depot flag starts true until that
        /// load decides.
        /// </summary>
        private bool _isDepotVisible = true;
        private bool _isOnlyQuantityVisible;
        public bool IsAddItemSelectedListVisible
        {
            get
            {
                return isAddItemSelectedListVisible;
            }
            set
            {
                isAddItemSelectedListVisible = value;
                OnPropertyChanged("IsAddItemSelectedListVisible");
            }
        }
        /// <summary>
        /// Set only by GetCompletedVisitDetails, true when the completed visit recorded no order
        /// rows.
        /// </summary>
        public bool IsNoDataFoundAddItem
        {
            get
            {
                return _isNoDataFoundAddItem;
            }
            set
            {
                _isNoDataFoundAddItem = value;
                OnPropertyChanged("IsNoDataFoundAddItem");
            }
        }
        public bool IsDepotVisible
        {
            get
            {
                return _isDepotVisible;
            }
            set
            {
                _isDepotVisible = value;
                OnPropertyChanged("IsDepotVisible");
            }
        }
        public bool IsOnlyQuantityVisible
        {
            get
            {
                return _isOnlyQuantityVisible;
            }
            set
            {
                _isOnlyQuantityVisible = value;
                OnPropertyChanged("IsOnlyQuantityVisible");
            }
        }
        /// <summary>
        /// Same 50-per-row plus 74 height rule as the stock list. Example: a single order row gives
        /// 124.
        /// </summary>
        private int addItemListHeight;
        public int AddItemListHeight
        {
            get { return addItemListHeight; }
            set { addItemListHeight = value; OnPropertyChanged("AddItemListHeight"); }
        }
        /// <summary>
        /// Removes a tapped order row together with its line in the seller's request. A seller with
        /// two lines loses only that product's line; a seller with one line loses the whole
        /// request, so no request with empty Details is left behind.
        /// </summary>
        public ICommand OnRemoveStockFromAddItemListTapped => new Command(
             (s) =>
             {
                 var item = s as ItemViewModel;
                 if (AddedItemsList != null && AddedItemsList.Count > 0 && OrderItemsList != null)
                 {
                     if (AddedItemsList.Contains(item))
                     {
                         AddedItemsList.Remove(item);
                         // The seller's request is found by SellerId; the first match is used.
                         var orderItemListForFilter = OrderItemsList.Where(x => x.SellerId == item.SellerId).FirstOrDefault();
                         if (orderItemListForFilter != null)
                         {
                             if (orderItemListForFilter.Details.Count() > 1)
                             {
                                 // Removed in place, so no other holder of the list keeps the line.
                                 orderItemListForFilter.Details.RemoveAll(y => y.ProductId == item.ProductId);
                             }
                             else
                             {
                                 OrderItemsList.Remove(orderItemListForFilter);
                             }
                         }
                         // Height and visibility are recomputed only when a row was actually
                         // removed; the empty test that follows then hides the list once it holds
                         // no rows.
                         AddItemListHeight = AddedItemsList.Count * 50 + 74;
                         IsAddItemSelectedListVisible = true;
                     }
                     if (AddedItemsList == null || AddedItemsList.Count == 0)
                     {
                         AddItemListHeight = 0;
                         IsAddItemSelectedListVisible = false;
                     }
                 }
             });

        /// <summary>
        /// Adds one order row for the chosen seller, product and optional depot, keeping
        /// AddedItemsList and OrderItemsList in step. There are three branches: no rows yet, a
        /// seller already listed, and a new seller beside existing rows.
        /// </summary>
        public ICommand AddItemAddCommand => new Command(
            async (s) =>
            {
                // Seller, item and quantity are required. The quantity is parsed as both decimal
                // and long, so only whole numbers are taken.
                if (string.IsNullOrEmpty(QuantityForAddItem) || SelectedSellerNameForAddItem == null || SelectedItemForAddItem == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "ok");
                    return;
                }
                if (!long.TryParse(QuantityForAddItem, out _))
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should be a whole number", "ok");
                    return;
                }
                if (AddedItemsList != null && AddedItemsList.Count > 0)
                {
                    // Sellers are matched by SellerId against the display rows.
                    var checkiflistcontainsSeller = AddedItemsList.Where(d => d.SellerId == SelectedSellerNameForAddItem.Value).FirstOrDefault();
                    if (checkiflistcontainsSeller != null)
                    {
                        // The product check looks across every seller's rows, so a product listed
                        // under any seller is refused for a seller that already has rows. A
                        // seller's first row is added without this check.
                        var checkiflistcontainsitem = AddedItemsList.Where(e => e.ProductId == SelectedItemForAddItem.Value).FirstOrDefault();
                        if (checkiflistcontainsitem == null)
                        {
                            AddedItemsList.Add(new ItemViewModel
                            {
                                ProductId = SelectedItemForAddItem.Value,
                                ProductName = SelectedItemForAddItem.Text,
                                SellerId = SelectedSellerNameForAddItem.Value,
                                SellerName = SelectedSellerNameForAddItem.Text,
                                Quantity = decimal.Parse(QuantityForAddItem),
                                IsAddVisible = IsAddVisible,
                                DepotId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DepotId,
                                DivisionId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DivisionId
                            });
                            // Appends to this seller's own Details.
                            var seller = OrderItemsList
                                        .Where(e => e.SellerId == checkiflistcontainsSeller.SellerId)
                                        .FirstOrDefault();
                            if (seller != null)
                            {
                                // Only a new line is added here: the request's Comment,
                                // DeliveryDate and ClientId stay as they were set with this
                                // seller's first row.
                                seller.Details.Add(
                                new ProductOrder
                                {
                                    ProductId = SelectedItemForAddItem.Value,
                                    Quantity = long.Parse(QuantityForAddItem),
                                    DepotId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DepotId,
                                    DivisionId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DivisionId
                                });
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Product already added", "ok");
                        }

                    }
                    else
                    {
                        AddedItemsList.Add(new ItemViewModel
                        {
                            ProductId = SelectedItemForAddItem.Value,
                            ProductName = SelectedItemForAddItem.Text,
                            SellerId = SelectedSellerNameForAddItem.Value,
                            SellerName = SelectedSellerNameForAddItem.Text,
                            Quantity = decimal.Parse(QuantityForAddItem),
                            IsAddVisible = IsAddVisible,
                            DepotId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DepotId,
                            DivisionId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DivisionId
                        });
                        // Each new seller gets a fresh list as its request's Details; its later
                        // lines are added to that list.
                        productOrderList = new List<ProductOrder>();
                        productOrderList.Add(
                            new ProductOrder
                            {
                                ProductId = SelectedItemForAddItem.Value,
                                Quantity = long.Parse(QuantityForAddItem),
                                DepotId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DepotId,
                                DivisionId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DivisionId
                            });

                        // Each new request carries the visit, the client, the user as owner and
                        // creator, the comment, the delivery date and the seller's IsWellalor
                        // flag. A null ClientId is sent as 0.
                        OrderItemsList.Add(new NewOrderRequestModel
                        {
                            SellerId = SelectedSellerNameForAddItem.Value,
                            Details = productOrderList,
                            ClientId = _visitScheduleListModel.ClientId == null ? 0 : _visitScheduleListModel.ClientId.Value,
                            UserId = userdata.UserId,
                            Comment = CommentForAddItem,
                            Createdby = userdata.UserId,
                            VisitId = _visitScheduleListModel.VisitId,
                            DeliveryDate = ExpectedDeliveryDate,
                            IsWellalor = SelectedSellerNameForAddItem.IsWellalor
                        });
                    }

                }
                else
                {
                    // First row: both collections are replaced, which raises their change
                    // notifications, and productOrderList is emptied so it can become the first
                    // request's Details.
                    AddedItemsList = new ObservableCollection<ItemViewModel>();
                    OrderItemsList = new ObservableCollection<NewOrderRequestModel>();
                    productOrderList.Clear();
                    AddedItemsList.Add(new ItemViewModel
                    {
                        ProductId = SelectedItemForAddItem.Value,
                        ProductName = SelectedItemForAddItem.Text,
                        SellerId = SelectedSellerNameForAddItem.Value,
                        SellerName = SelectedSellerNameForAddItem.Text,
                        IsAddVisible = IsAddVisible,
                        DepotId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DepotId,
                        DivisionId= SelectedItemForDepo == null ? null : SelectedItemForDepo.DivisionId,
                        Quantity = decimal.Parse(QuantityForAddItem)
                    });
                    productOrderList.Add(
                        new ProductOrder
                        {
                            ProductId = SelectedItemForAddItem.Value,
                            Quantity = long.Parse(QuantityForAddItem),
                            DepotId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DepotId,
                            DivisionId = SelectedItemForDepo == null ? null : SelectedItemForDepo.DivisionId
                        });
                    OrderItemsList.Add(new NewOrderRequestModel
                    {
                        SellerId = SelectedSellerNameForAddItem.Value,
                        Details = productOrderList,
                        ClientId = _visitScheduleListModel.ClientId == null ? 0 : _visitScheduleListModel.ClientId.Value,
                        UserId = userdata.UserId,
                        Comment = CommentForAddItem,
                        Createdby = userdata.UserId,
                        VisitId = _visitScheduleListModel.VisitId,
                        DeliveryDate = ExpectedDeliveryDate,
                        IsWellalor = SelectedSellerNameForAddItem.IsWellalor
                    });
                }
                // In every branch, a refused duplicate included, the height is recomputed and the
                // product, depot, quantity, comment and stock labels are reset. The seller stays
                // chosen, so the next product is added under the same seller unless another is
                // picked.
                AddItemListHeight = AddedItemsList.Count * 50 + 74;
                IsAddItemSelectedListVisible = true;
                // The depot is cleared first; clearing the product would also clear it through the
                // product setter.
                SelectedItemForDepo = null;
                SelectedItemForAddItem = null;
                QuantityForAddItem = string.Empty;
                CommentForAddItem = string.Empty;
                SelectItemNameForAddItemDetails = "Select item";
                SelectItemNameForDepot = "Select Depo";
                SellerStockForAddItem = "0";
                DepotStockForAddItem = "0";
            });



        /// <summary>
        /// Fetches the chosen seller's stock of a product and shows it. It is async void, so
        /// callers do not wait for it and its exceptions are not returned to them. It reads
        /// SelectedSellerNameForAddItem, so a seller must already be chosen.
        /// </summary>
        private async void GetSellerStock(long productId)
        {
            var stockResponse = await APIManager.Instance.GetSellerProductStockApi(userdata.Token, SelectedSellerNameForAddItem.Value, productId);
            SellerStockForAddItem = stockResponse.Data.ToString();
        }


        /// <summary>
        /// Same pattern as GetSellerStock, for a depot and the current product.
        /// SelectedItemForAddItem must be set, which the depot picker's guard ensures.
        /// </summary>
        private async void GetDepotStock(long? depotId)
        {
            var stockResponse = await APIManager.Instance.GetDepoStockApi(userdata.Token, depotId, SelectedItemForAddItem.Value);
            DepotStockForAddItem = stockResponse.Data.ToString();
        }
        #endregion

        #region Discussed Items - Bindings

        /// <summary>
        /// Discussed-item pickers set flag positions five (item) and six (type); neither needs an
        /// earlier choice.
        /// </summary>
        public ICommand OpenSelectItemForDiscussedItemPopUpCommand => new Command(
             async (s) =>
             {
                 await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, false, true));
             });

        public ICommand OpenSelectedTypeDiscussedItemPopUpCommand => new Command(
            async (s) =>
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, false, false, true));
            });

        public string itemNameForDiscussedItems = "Select item";
        public string ItemNameForDiscussedItems
        {
            get { return itemNameForDiscussedItems; }
            set
            {
                itemNameForDiscussedItems = value;
                OnPropertyChanged("ItemNameForDiscussedItems");
            }
        }
        public string itemTypeNameForDiscussedItems = "Type ";
        public string ItemTypeNameForDiscussedItems
        {
            get { return itemTypeNameForDiscussedItems; }
            set
            {
                itemTypeNameForDiscussedItems = value;
                OnPropertyChanged("ItemTypeNameForDiscussedItems");
            }
        }
        public DropDownListModel selectedItemForDiscussedItem;
        /// <summary>
        /// Choosing a discussed item copies its Text into the label; null leaves the label, which
        /// AddDiscussedItemCommand resets itself.
        /// </summary>
        public DropDownListModel SelectedItemForDiscussedItem
        {
            get
            {
                return selectedItemForDiscussedItem;
            }
            set
            {
                if (value != null)
                {
                    ItemNameForDiscussedItems = value.Text;
                }
                selectedItemForDiscussedItem = value;
                OnPropertyChanged("SelectedItemForDiscussedItem");
            }
        }
        /// <summary>
        /// Choosing a type copies its Text into the type label; AddDiscussedItemCommand resets it
        /// after each row.
        /// </summary>
        public DropDownListModel selectedTypeDiscussedItem;
        public DropDownListModel SelectedTypeDiscussedItem
        {
            get
            {
                return selectedTypeDiscussedItem;
            }
            set
            {
                if (value != null)
                {
                    ItemTypeNameForDiscussedItems = value.Text;
                }
                selectedTypeDiscussedItem = value;
                OnPropertyChanged("SelectedTypeDiscussedItem");
            }
        }

        /// <summary>
        /// Discussed item and type choices, taken from the catalog's DiscussedItemList and
        /// DiscussedItemTypeList.
        /// </summary>
        public ObservableCollection<DropDownListModel> ItemsListForDiscussedItem { get; set; }
        public ObservableCollection<DropDownListModel> TypeListForDiscussedItem { get; set; }


        /// <summary>
        /// Discussed rows, one per item, each with its type id and type text.
        /// </summary>
        public ObservableCollection<DiscussedItemViewModel> discussedItemsList;
        public ObservableCollection<DiscussedItemViewModel> DiscussedItemsList
        {
            get { return discussedItemsList; }
            set { discussedItemsList = value; OnPropertyChanged("DiscussedItemsList"); }
        }
        private bool isDiscussedItemSelectedListVisible;
        private bool _isNoDataFoundDiscussedItem;
        public bool IsDiscussedItemSelectedListVisible
        {
            get
            {
                return isDiscussedItemSelectedListVisible;
            }
            set
            {
                isDiscussedItemSelectedListVisible = value;
                OnPropertyChanged("IsDiscussedItemSelectedListVisible");
            }
        }
        public bool IsNoDataFoundDiscussedItem
        {
            get
            {
                return _isNoDataFoundDiscussedItem;
            }
            set
            {
                _isNoDataFoundDiscussedItem = value;
                OnPropertyChanged("IsNoDataFoundDiscussedItem");
            }
        }
        /// <summary>
        /// Same height rule as the other lists. Example: two discussed rows give 174.
        /// </summary>
        private int discussedItemListHeight;
        public int DiscussedItemListHeight
        {
            get { return discussedItemListHeight; }
            set { discussedItemListHeight = value; OnPropertyChanged("DiscussedItemListHeight"); }
        }
        /// <summary>
        /// Removes a tapped discussed row. The height changes only when the row was found, and the
        /// list hides at zero height once it is empty.
        /// </summary>
        public ICommand OnRemoveDiscussedItemFromListTapped => new Command(
            (s) =>
            {
                var item = s as DiscussedItemViewModel;
                if (DiscussedItemsList != null && DiscussedItemsList.Count > 0)
                {
                    if (DiscussedItemsList.Contains(item))
                    {
                        DiscussedItemsList.Remove(item);
                        DiscussedItemListHeight = DiscussedItemsList.Count * 50 + 74;
                        IsDiscussedItemSelectedListVisible = true;
                    }
                    if (DiscussedItemsList == null || DiscussedItemsList.Count == 0)
                    {
                        DiscussedItemListHeight = 0;
                        IsDiscussedItemSelectedListVisible = false;
                    }
                }
            });

        /// <summary>
        /// Adds a discussed row from the chosen item and type, both required. Rows are unique by
        /// item (ProductId) whatever the type, so one item cannot be listed under two types.
        /// </summary>
        public ICommand AddDiscussedItemCommand => new Command(
            async (s) =>
            {
                if (SelectedItemForDiscussedItem == null || SelectedTypeDiscussedItem == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "ok");
                    return;
                }
                if (DiscussedItemsList != null && DiscussedItemsList.Count > 0)
                {
                    var checkiflistcontainsitem = DiscussedItemsList.Where(d => d.ProductId == SelectedItemForDiscussedItem.Value).FirstOrDefault();
                    if (checkiflistcontainsitem == null)
                    {
                        DiscussedItemsList.Add(new DiscussedItemViewModel
                        {
                            ProductId = SelectedItemForDiscussedItem.Value,
                            ProductName = SelectedItemForDiscussedItem.Text,
                            IsAddVisible = IsAddVisible,
                            DiscussedItemTypeId = SelectedTypeDiscussedItem.Value,
                            DiscussedItemType = SelectedTypeDiscussedItem.Text
                        });
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Product already added", "ok");
                    }
                }
                else
                {
                    DiscussedItemsList = new ObservableCollection<DiscussedItemViewModel>
                    {
                        new DiscussedItemViewModel
                        {
                            ProductId =SelectedItemForDiscussedItem.Value,
                            ProductName = SelectedItemForDiscussedItem.Text,
                            IsAddVisible = IsAddVisible,
                            DiscussedItemTypeId = SelectedTypeDiscussedItem.Value,
                            DiscussedItemType = SelectedTypeDiscussedItem.Text
                        }
                    };
                }
                // As in the stock section, the height and the inputs are reset even after a
                // refused duplicate.
                DiscussedItemListHeight = DiscussedItemsList.Count * 50 + 74;
                IsDiscussedItemSelectedListVisible = true;
                SelectedItemForDiscussedItem = null;
                SelectedTypeDiscussedItem = null;
                ItemNameForDiscussedItems = "Select item";
                ItemTypeNameForDiscussedItems = "Type";
            });
        #endregion

        #region Sample Product - Bindings

        /// <summary>
        /// Sample product picker at flag position seven. The batch picker at position eight needs a
        /// product first, because batches are loaded per product.
        /// </summary>
        public ICommand OpenSelectItemForSampleProductPopUpCommand => new Command(
             async (s) =>
             {
                 await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, false, false, false, true));
             });
        public ICommand OpenSelectItemForBatchPopUpCommand => new Command(
             async (s) =>
             {
                 if (SamplePreoductSelectedProduct != null)
                 {
                     await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, false, false, false, false, true));
                 }
                 else
                 {
                     await Application.Current.MainPage.DisplayAlert("Alert", "Please select product first", "Ok");
                 }

             });
        public DropDownListModel samplePreoductSelectedProduct;
        /// <summary>
        /// Choosing a sample product sets its label and starts loading that product's batches into
        /// BatchListSampleProduct. Clearing it to null keeps the previous batch list.
        /// </summary>
        public DropDownListModel SamplePreoductSelectedProduct
        {
            get
            {
                return samplePreoductSelectedProduct;
            }
            set
            {
                if (value != null)
                {
                    ItemNameForSampleProduct = value.Text;
                    // GetBatch is async void, so the batch list may still be loading when the
                    // batch picker opens.
                    GetBatch(value.Value, "SampleProduct");
                }
                samplePreoductSelectedProduct = value;
                OnPropertyChanged("SamplePreoductSelectedProduct");
            }
        }
        /// <summary>
        /// Loads the batches issued to this user for a product. The callingFrom tag routes the
        /// result: "SampleProduct" fills the sample batch list and any other value fills the gift
        /// batch list. Null Data leaves the current list unchanged.
        /// </summary>
        private async void GetBatch(int productId, string callingFrom)
        {
            var response = await APIManager.Instance.GetBatchListByIssuedProductIdAndUserIdApi(userdata.Token, productId, userdata.UserId);
            if (response.Data != null)
            {
                if (callingFrom == "SampleProduct")
                {
                    BatchListSampleProduct = new ObservableCollection<BatchListModel>(response.Data);
                }
                else
                {
                    BatchListGift = new ObservableCollection<BatchListModel>(response.Data);
                }
            }
        }

        public BatchListModel _selectedBatchSampleProduct;
        public BatchListModel SelectedBatchSampleProduct
        {
            get
            {
                return _selectedBatchSampleProduct;
            }
            set
            {
                if (value != null)
                {
                    ItemNameForBatch = value.Text;
                    // The remaining count is the picked batch's own: Quantity less DistributedStock,
                    // less what this check-out already lists from the batch. For example, Quantity
                    // 100, DistributedStock 30 and a listed 20 give 50.
                    RemainingItemSampleProduct = (value.Quantity - value.DistributedStock - (SampleProductSelectedList?.Where(l => l.BatchId == value.Value).Sum(l => l.Quantity) ?? 0)).ToString();
                    remainingBatchSampleProductId = value.Value;
                    // OutOfSampleProduct shows the batch's full Quantity, the total that the
                    // remaining count is out of.
                    OutOfSampleProduct = value.Quantity.ToString();
                }

                // A null value, as set after an add, keeps the remaining count and the remembered
                // batch id, so the shown count still belongs to the last batch.
                _selectedBatchSampleProduct = value;
                OnPropertyChanged("SelectedBatchSampleProduct");
            }
        }
        public string itemNameForSampleProduct = "Select item";
        // The batch whose remaining count RemainingItemSampleProduct shows.
        long? remainingBatchSampleProductId;
        private string _remainingItemSampleProduct = "0";
        private string _outOfSampleProduct = "0";
        public string ItemNameForSampleProduct
        {
            get { return itemNameForSampleProduct; }
            set
            {
                itemNameForSampleProduct = value;
                OnPropertyChanged("ItemNameForSampleProduct");
            }
        }
        public string _itemNameForBatch = "Select batch";
        public string ItemNameForBatch
        {
            get { return _itemNameForBatch; }
            set
            {
                _itemNameForBatch = value;
                OnPropertyChanged("ItemNameForBatch");
            }
        }
        public string sampleProductQuantity;
        public string SampleProductQuantity
        {
            get { return sampleProductQuantity; }
            set
            {
                sampleProductQuantity = value;
                OnPropertyChanged("SampleProductQuantity");
            }
        }
        /// <summary>
        /// Sample products from the catalog's SampleProductList.
        /// </summary>
        public ObservableCollection<DropDownListModel> SampleProductsList { get; set; }



        bool isSampleProductSelectedListVisible;
        private bool _isNoDataFoundSampleProduct;
        private int sampleProdutSelectedListHeight;
        public bool IsSampleProductSelectedListVisible
        {
            get
            {
                return isSampleProductSelectedListVisible;
            }
            set
            {
                isSampleProductSelectedListVisible = value;
                OnPropertyChanged("IsSampleProductSelectedListVisible");
            }
        }
        public bool IsNoDataFoundSampleProduct
        {
            get
            {
                return _isNoDataFoundSampleProduct;
            }
            set
            {
                _isNoDataFoundSampleProduct = value;
                OnPropertyChanged("IsNoDataFoundSampleProduct");
            }
        }

        /// <summary>
        /// Same height rule as the other lists. Example: four sample rows give 274.
        /// </summary>
        public int SampleProdutSelectedListHeight
        {
            get { return sampleProdutSelectedListHeight; }
            set { sampleProdutSelectedListHeight = value; OnPropertyChanged("SampleProdutSelectedListHeight"); }
        }

        /// <summary>
        /// Remaining count as text. AddSampleProductsCommand parses it as a decimal; it starts as
        /// "0" and is then set by the batch setter and the add and remove commands.
        /// </summary>
        public string RemainingItemSampleProduct
        {
            get { return _remainingItemSampleProduct; }
            set
            {
                _remainingItemSampleProduct = value;
                OnPropertyChanged("RemainingItemSampleProduct");
            }
        }
        public string OutOfSampleProduct
        {
            get { return _outOfSampleProduct; }
            set
            {
                _outOfSampleProduct = value;
                OnPropertyChanged("OutOfSampleProduct");
            }
        }


        /// <summary>
        /// Sample rows, one per product. Each keeps its BatchId and quantity, which the batch
        /// setter sums to subtract the rows already listed from that batch.
        /// </summary>
        public ObservableCollection<SampleProductViewModel> sampleProductSelectedList;
        public ObservableCollection<SampleProductViewModel> SampleProductSelectedList
        {
            get { return sampleProductSelectedList; }
            set { sampleProductSelectedList = value; OnPropertyChanged("SampleProductSelectedList"); }
        }

        /// <summary>
        /// Batches for the chosen sample product, replaced as a whole by GetBatch.
        /// </summary>
        public ObservableCollection<BatchListModel> _batchListSampleProduct;
        public ObservableCollection<BatchListModel> BatchListSampleProduct
        {
            get { return _batchListSampleProduct; }
            set { _batchListSampleProduct = value; OnPropertyChanged("BatchListSampleProduct"); }
        }


        /// <summary>
        /// Removes a tapped sample row; the list hides at zero height once it is empty.
        /// </summary>
        public ICommand OnRemoveSampleProductFromListTapped => new Command(
            (s) =>
            {
                var item = s as SampleProductViewModel;
                if (SampleProductSelectedList != null && SampleProductSelectedList.Count > 0)
                {
                    if (SampleProductSelectedList.Contains(item))
                    {
                        SampleProductSelectedList.Remove(item);
                        // Removing a line gives its quantity back to the remaining count when that
                        // count is its batch's. For example, remaining 40 plus a removed 10 gives 50.
                        if (item.BatchId == remainingBatchSampleProductId)
                            RemainingItemSampleProduct = (decimal.Parse(RemainingItemSampleProduct) + item.Quantity).ToString();
                        SampleProdutSelectedListHeight = SampleProductSelectedList.Count * 50 + 74;
                        IsSampleProductSelectedListVisible = true;
                    }
                    if (SampleProductSelectedList == null || SampleProductSelectedList.Count == 0)
                    {
                        SampleProdutSelectedListHeight = 0;
                        IsSampleProductSelectedListVisible = false;
                    }
                }
            });

        /// <summary>
        /// Adds a sample row within the chosen batch's remaining count. The quantity must parse as
        /// a decimal, and a product already listed is refused whatever its batch. Example:
        /// remaining 50 and quantity 20 add the row and leave 30; quantity 60 would leave -10, so
        /// it is refused and the quantity cleared.
        /// </summary>
        public ICommand AddSampleProductsCommand => new Command(
            async (s) =>
            {
                if (string.IsNullOrEmpty(SampleProductQuantity) || SamplePreoductSelectedProduct == null || SelectedBatchSampleProduct == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "Ok");
                    return;
                }
                if (!decimal.TryParse(SampleProductQuantity, out _))
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should be a number", "Ok");
                    return;
                }
                if (SampleProductSelectedList != null && SampleProductSelectedList.Count > 0)
                {
                    var checkiflistcontainsitem = SampleProductSelectedList.Where(d => d.ProductId == SamplePreoductSelectedProduct.Value).FirstOrDefault();
                    if (checkiflistcontainsitem == null)
                    {
                        // The subtraction uses the shown remaining count. That count belongs to
                        // the selected batch, because the batch setter set it and a batch is
                        // required above.
                        remainingItem = decimal.Parse(RemainingItemSampleProduct) - decimal.Parse(SampleProductQuantity);
                        if (remainingItem >= 0)
                        {
                            SampleProductSelectedList.Add(new SampleProductViewModel
                            {
                                ProductId = SamplePreoductSelectedProduct.Value,
                                ProductName = SamplePreoductSelectedProduct.Text,
                                BatchId = SelectedBatchSampleProduct.Value,
                                IsAddVisible = IsAddVisible,
                                Quantity = decimal.Parse(SampleProductQuantity)
                            });
                            RemainingItemSampleProduct = remainingItem.ToString();
                            IsSampleProductSelectedListVisible = true;
                            // Clearing the product and batch after an add leaves the remaining
                            // count of that batch on screen.
                            SamplePreoductSelectedProduct = null;
                            SelectedBatchSampleProduct = null;
                            SampleProductQuantity = string.Empty;
                            ItemNameForSampleProduct = "Select item";
                            ItemNameForBatch = "Select Batch";
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should not greater than remaining items", "Ok");
                            SampleProductQuantity = string.Empty;
                        }
                    }
                    else
                    {
                        // On a duplicate, every input is cleared, not only the quantity.
                        await Application.Current.MainPage.DisplayAlert("Alert", "Item already added", "Ok");
                        SamplePreoductSelectedProduct = null;
                        SelectedBatchSampleProduct = null;
                        SampleProductQuantity = string.Empty;
                        ItemNameForSampleProduct = "Select item";
                        ItemNameForBatch = "Select Batch";
                    }
                }
                else
                {
                    var remainingItem = decimal.Parse(RemainingItemSampleProduct) - decimal.Parse(SampleProductQuantity);
                    if (remainingItem >= 0)
                    {
                        SampleProductSelectedList = new ObservableCollection<SampleProductViewModel>
                        {
                             new SampleProductViewModel
                             {
                                 ProductId = SamplePreoductSelectedProduct.Value,
                                 ProductName = SamplePreoductSelectedProduct.Text,
                                 BatchId = SelectedBatchSampleProduct.Value,
                                 IsAddVisible = IsAddVisible,
                                 Quantity = decimal.Parse(SampleProductQuantity)
                             }
                        };
                        RemainingItemSampleProduct = remainingItem.ToString();
                        IsSampleProductSelectedListVisible = true;
                        SamplePreoductSelectedProduct = null;
                        SelectedBatchSampleProduct = null;
                        SampleProductQuantity = string.Empty;
                        ItemNameForSampleProduct = "Select item";
                        ItemNameForBatch = "Select Batch";
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should not greater than remaining items", "Ok");
                        SampleProductQuantity = string.Empty;
                    }
                }
                // Recomputed for every outcome. The collection is not null, because the
                // constructor creates it and this command only replaces it with a filled one.
                SampleProdutSelectedListHeight = SampleProductSelectedList.Count * 50 + 74;
            });


        #endregion

        #region Gifts - Bindings
        /// <summary>
        /// Gift pickers mirror the sample ones at flag positions nine and ten; the gift batch
        /// picker needs a gift first.
        /// </summary>
        public ICommand OpenSelectItemForGiftsPopUpCommand => new Command(
         async (s) =>
         {
             await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, false, false, false, false, false, true));
         });
        public ICommand OpenSelectItemForBatchGiftPopUpCommand => new Command(
              async (s) =>
              {
                  if (GiftSelecteds != null)
                  {
                      await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.SuggetionListPopup(this, false, false, false, false, false, false, false, false, false, true));
                  }
                  else
                  {
                      await Application.Current.MainPage.DisplayAlert("Alert", "Please select product first", "Ok");
                  }

              });

        public DropDownListModel giftSelecteds;
        /// <summary>
        /// Choosing a gift sets its label and loads its batches through GetBatch with the "Gift"
        /// tag, which routes them to BatchListGift.
        /// </summary>
        public DropDownListModel GiftSelecteds
        {
            get
            {
                return giftSelecteds;
            }
            set
            {
                if (value != null)
                {
                    ItemNameForGifts = value.Text;
                    GetBatch(value.Value, "Gift");
                }
                giftSelecteds = value;
                OnPropertyChanged("GiftSelecteds");
            }
        }

        public BatchListModel _selectedBatchGift;
        public BatchListModel SelectedBatchGift
        {
            get
            {
                return _selectedBatchGift;
            }
            set
            {
                if (value != null)
                {
                    ItemNameForBatchGift = value.Text;
                    // Works the same way as the sample batch: the batch's Quantity minus
                    // DistributedStock, less what this check-out already lists from it.
                    RemainingItemGift = (value.Quantity - value.DistributedStock - (GiftSelectedList?.Where(l => l.BatchId == value.Value).Sum(l => l.Quantity) ?? 0)).ToString();
                    remainingBatchGiftId = value.Value;
                    // OutOfGift shows the batch's total Quantity. With Quantity 80,
                    // DistributedStock 20 and no listed rows from it, the screen reads 60 out of
                    // 80.
                    OutOfGift = value.Quantity.ToString();
                }

                _selectedBatchGift = value;
                OnPropertyChanged("SelectedBatchGift");
            }
        }
        public string itemNameForGifts = "Select item";
        // The batch whose remaining count RemainingItemGift shows.
        long? remainingBatchGiftId;
        public string ItemNameForGifts
        {
            get { return itemNameForGifts; }
            set
            {
                itemNameForGifts = value;
                OnPropertyChanged("ItemNameForGifts");
            }
        }
        public string _itemNameForBatchGift = "Select batch";
        public string ItemNameForBatchGift
        {
            get { return _itemNameForBatchGift; }
            set
            {
                _itemNameForBatchGift = value;
                OnPropertyChanged("ItemNameForBatchGift");
            }
        }
        public string giftQuantity;
        public string GiftQuantity
        {
            get { return giftQuantity; }
            set
            {
                giftQuantity = value;
                OnPropertyChanged("GiftQuantity");
            }
        }
        /// <summary>
        /// Gift choices from the catalog's GiftList.
        /// </summary>
        public ObservableCollection<DropDownListModel> GiftsListLocal { get; set; }

        bool isGiftsSelectedListVisible;
        private bool _isNoDataFoundGift;
        private int giftSelectedListHeight;

        public bool IsGiftsSelectedListVisible
        {
            get
            {
                return isGiftsSelectedListVisible;
            }
            set
            {
                isGiftsSelectedListVisible = value;
                OnPropertyChanged("IsGiftsSelectedListVisible");
            }
        }
        public bool IsNoDataFoundGift
        {
            get
            {
                return _isNoDataFoundGift;
            }
            set
            {
                _isNoDataFoundGift = value;
                OnPropertyChanged("IsNoDataFoundGift");
            }
        }

        public int GiftSelectedListHeight
        {
            get { return giftSelectedListHeight; }
            set { giftSelectedListHeight = value; OnPropertyChanged("GiftSelectedListHeight"); }
        }

        private string _remainingItemGift = "0";
        public string RemainingItemGift
        {
            get { return _remainingItemGift; }
            set
            {
                _remainingItemGift = value;
                OnPropertyChanged("RemainingItemGift");
            }
        }

        private string _outOfGift = "0";
        public string OutOfGift
        {
            get { return _outOfGift; }
            set
            {
                _outOfGift = value;
                OnPropertyChanged("OutOfGift");
            }
        }


        /// <summary>
        /// Gift rows, unique by gift product. Each keeps its BatchId and quantity, which the gift
        /// batch setter sums.
        /// </summary>
        public ObservableCollection<GiftsViewModel> giftSelectedList;
        public ObservableCollection<GiftsViewModel> GiftSelectedList
        {
            get { return giftSelectedList; }
            set { giftSelectedList = value; OnPropertyChanged("GiftSelectedList"); }
        }

        /// <summary>
        /// Batches for the chosen gift, replaced as a whole by GetBatch.
        /// </summary>
        public ObservableCollection<BatchListModel> _batchListGift;
        public ObservableCollection<BatchListModel> BatchListGift
        {
            get { return _batchListGift; }
            set { _batchListGift = value; OnPropertyChanged("BatchListGift"); }
        }

        /// <summary>
        /// Removes a tapped gift row; the list hides at zero height once it is empty.
        /// </summary>
        public ICommand OnRemoveGiftFromListTapped => new Command(
           (s) =>
           {
               var item = s as GiftsViewModel;
               if (GiftSelectedList != null && GiftSelectedList.Count > 0)
               {
                   if (GiftSelectedList.Contains(item))
                   {
                       GiftSelectedList.Remove(item);
                       // Removing a gift line returns its quantity to the remaining count when
                       // that count is its batch's.
                       if (item.BatchId == remainingBatchGiftId)
                           RemainingItemGift = (decimal.Parse(RemainingItemGift) + item.Quantity).ToString();
                       GiftSelectedListHeight = GiftSelectedList.Count * 50 + 74;
                       IsGiftsSelectedListVisible = true;
                   }
                   if (GiftSelectedList == null || GiftSelectedList.Count == 0)
                   {
                       GiftSelectedListHeight = 0;
                       IsGiftsSelectedListVisible = false;
                   }
               }
           });

        /// <summary>
        /// Adds a gift row under the same rules as AddSampleProductsCommand: unique by gift
        /// product, quantity a decimal, and not above the remaining count. Example: remaining 5 and
        /// quantity 5 leave 0 and the row is accepted; quantity 6 is refused.
        /// </summary>
        public ICommand AddGiftCommand => new Command(
            async (s) =>
            {
                if (string.IsNullOrEmpty(GiftQuantity) || GiftSelecteds == null || SelectedBatchGift == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "Ok");
                    return;
                }
                if (!decimal.TryParse(GiftQuantity, out _))
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should be a number", "Ok");
                    return;
                }
                if (GiftSelectedList != null && GiftSelectedList.Count > 0)
                {
                    var checkiflistcontainsitem = GiftSelectedList.Where(d => d.ProductId == GiftSelecteds.Value).FirstOrDefault();
                    if (checkiflistcontainsitem == null)
                    {
                        remainingItem = decimal.Parse(RemainingItemGift) - decimal.Parse(GiftQuantity);
                        if (remainingItem >= 0)
                        {
                            GiftSelectedList.Add(new GiftsViewModel
                            {
                                ProductId = GiftSelecteds.Value,
                                ProductName = GiftSelecteds.Text,
                                BatchId = SelectedBatchGift.Value,
                                IsAddVisible = IsAddVisible,
                                Quantity = decimal.Parse(GiftQuantity)

                            });
                            RemainingItemGift = remainingItem.ToString();
                            IsGiftsSelectedListVisible = true;
                            GiftSelecteds = null;
                            SelectedBatchGift = null;
                            GiftQuantity = string.Empty;
                            ItemNameForGifts = "Select item";
                            ItemNameForBatchGift = "Select batch";
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should not greater than remaining items", "ok");
                            GiftQuantity = string.Empty;
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Item already added", "Ok");
                        GiftSelecteds = null;
                        SelectedBatchGift = null;
                        GiftQuantity = string.Empty;
                        ItemNameForGifts = "Select item";
                        ItemNameForBatchGift = "Select batch";
                    }
                }
                else
                {
                    remainingItem = decimal.Parse(RemainingItemGift) - decimal.Parse(GiftQuantity);
                    if (remainingItem >= 0)
                    {
                        GiftSelectedList = new ObservableCollection<GiftsViewModel>
                        {
                          new GiftsViewModel
                          {
                              ProductId = GiftSelecteds.Value,
                              ProductName = GiftSelecteds.Text,
                              BatchId = SelectedBatchGift.Value,
                              IsAddVisible = IsAddVisible,
                              Quantity = decimal.Parse(GiftQuantity),
                          }
                        };
                        RemainingItemGift = remainingItem.ToString();
                        IsGiftsSelectedListVisible = true;
                        GiftSelecteds = null;
                        SelectedBatchGift = null;
                        GiftQuantity = string.Empty;
                        ItemNameForGifts = "Select item";
                        ItemNameForBatchGift = "Select batch";
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Quantity should not greater than remaining items", "Ok");
                        GiftQuantity = string.Empty;
                    }
                }
                // Recomputed for every outcome, as in the sample section.
                GiftSelectedListHeight = GiftSelectedList.Count * 50 + 74;
            });


        #endregion
        /// <summary>
        /// Minutes of meeting text. CheckOutCommand refuses to send while it is empty, and it
        /// becomes the payload's MOM.
        /// </summary>
        public string minutesOfMeetingsText = string.Empty;
        public string MinutesOfMeetingsText
        {
            get
            {
                return minutesOfMeetingsText;
            }
            set
            {
                minutesOfMeetingsText = value;
                OnPropertyChanged("MinutesOfMeetingsText");
            }
        }
        public DateTime? _followUpDate;
        /// <summary>
        /// Chosen follow-up date; CheckOutCommand sends it only when it is today or later.
        /// </summary>
        public DateTime? FollowUpDate
        {
            get
            {
                return _followUpDate;
            }
            set
            {
                _followUpDate = value;
                OnPropertyChanged("FollowUpDate");
            }
        }
        /// <summary>
        /// Earliest selectable follow-up date, fixed at the date on which the view model was built.
        /// </summary>
        public DateTime _minimumFollowUpdate = DateTime.Now.Date;
        public DateTime MinimumFollowUpdate
        {
            get
            {
                return _minimumFollowUpdate;
            }
            set
            {
                _minimumFollowUpdate = value;
                OnPropertyChanged("MinimumFollowUpdate");
            }
        }

        /// <summary>
        /// Handles the late check-out box. When the server date is past the route's end date, the
        /// box is forced on and cannot be turned off; otherwise each tap toggles it. Every tap
        /// resets EndTime to the current time of day.
        /// </summary>
        public ICommand LateCheckOutCommand => new Command(
            async (s) =>
            {
                if (_visitScheduleListModel.ServerDateTime.HasValue)
                {
                    if (_visitScheduleListModel.ServerDateTime.Value.Date > _visitScheduleListModel.RouteToDate.Date)
                    {
                        LateCheckOutIcon = "BlueSelectedCheckBox.png";
                        IsEndTimeDisable = false;
                        IsEndTimeEnable = true;
                        IsLateCheckOut = true;
                    }
                    else 
                    {
                        IsLateCheckOut = !IsLateCheckOut;
                    }
                }
                else
                {
                    IsLateCheckOut = !IsLateCheckOut;
                }
                EndTime = DateTime.Now.TimeOfDay;
            });

        public string _lateCheckOutIcon = "BlueUnSelectedCheckBox.png";
        /// <summary>
        /// Image file name of the late check-out box. It is set by IsLateCheckOut's setter and by
        /// the constructor and load paths.
        /// </summary>
        public string LateCheckOutIcon
        {
            get
            {
                return _lateCheckOutIcon;
            }
            set
            {
                _lateCheckOutIcon = value;
                OnPropertyChanged("LateCheckOutIcon");
            }
        }
        public bool _isLateCheckOut = false;
        /// <summary>
        /// Setting the flag also sets the icon and the end-time enable pair: true shows the
        /// selected icon and enables the end-time picker, false the reverse.
        /// </summary>
        public bool IsLateCheckOut
        {
            get { return _isLateCheckOut; }
            set
            {
                if (value)
                {
                    LateCheckOutIcon = "BlueSelectedCheckBox.png";
                    IsEndTimeDisable = false;
                    IsEndTimeEnable = true;

                }
                else
                {
                    LateCheckOutIcon = "BlueUnSelectedCheckBox.png";
                    IsEndTimeDisable = true;
                    IsEndTimeEnable = false;
                }
                _isLateCheckOut = value;
                OnPropertyChanged("IsLateCheckOut");
            }
        }

        /// <summary>
        /// Check-out time of day; it starts at the time the view model was built. A late check-out
        /// sends the visit's day plus this time.
        /// </summary>
        public TimeSpan _endTime = DateTime.Now.TimeOfDay;
        public TimeSpan EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                OnPropertyChanged("EndTime");
            }
        }
        public bool _isEndTimeEnable = false;
        /// <summary>
        /// Enable and disable flags of the end-time picker. Every place that sets one sets the
        /// other to its opposite.
        /// </summary>
        public bool IsEndTimeEnable
        {
            get
            {
                return _isEndTimeEnable;
            }
            set
            {
                _isEndTimeEnable = value;
                OnPropertyChanged("IsEndTimeEnable");
            }
        }
        public bool _isEndTimeDisable = true;
        public bool IsEndTimeDisable
        {
            get
            {
                return _isEndTimeDisable;
            }
            set
            {
                _isEndTimeDisable = value;
                OnPropertyChanged("IsEndTimeDisable");
            }
        }
        /// <summary>
        /// Builds and sends the check-out: show the loading popup, require minutes, settle the
        /// follow-up date and check-out time, copy the rows into detailsViewModel, encode the
        /// photos, then require a stored token and GPS. Online it posts and navigates back; offline
        /// it queues the payload in the local store and marks the cached visit completed.
        /// </summary>
        public ICommand CheckOutCommand => new Command(
        async (s) =>
        {
            try
            {
                // The loading popup is closed at the end of the try, on the early return below, or
                // in the catch.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup());
                if (!string.IsNullOrEmpty(MinutesOfMeetingsText))
                {
                    List<UserModel> userData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    CheckOutVisitViewModelMain vistiDetails = new CheckOutVisitViewModelMain();
                    // VisitId ties the payload, and later any offline queue entry, to this visit.
                    detailsViewModel.VisitId = _visitScheduleListModel.VisitId;
                    detailsViewModel.MOM = MinutesOfMeetingsText;
                    // A past follow-up date is dropped rather than refused. Example: a date set to
                    // yesterday is sent as null; today or a later date is sent as chosen.
                    if (FollowUpDate!=null && FollowUpDate.Value.Date>=DateTime.Now.Date)
                    {
                        detailsViewModel.FollowUpDate = FollowUpDate;
                    }
                    else
                    {
                        detailsViewModel.FollowUpDate = null;
                    }
                    
                    // Late check-out is sent as not on time, with the chosen time on the visit's
                    // day: the route's start date for a pending check-out, else the check-in date.
                    // Example: an EndTime of 14:30 on a pending visit gives the route's start day
                    // at 14:30.
                    if (IsLateCheckOut)
                    {
                        detailsViewModel.IsCheckOutOnTime = false;
                        detailsViewModel.IsCheckOutSynchOnTime = true;
                        DateTime checkouttime;
                        if (CallingFrom == MyVisitStatus.PendingForCheckOut)
                        {
                            checkouttime = _visitScheduleListModel.RouteFromDate.Date.Add(EndTime);
                        }
                        else
                        {
                            checkouttime = _visitScheduleListModel.CheckInData.Date.Date.Add(EndTime);
                        }
                        detailsViewModel.Date = checkouttime;
                    }
                    else
                    {
                        // An on-time check-out is refused once the server date is past the route's
                        // end date; the user has to tick late check-out and give a time.
                        if (_visitScheduleListModel.ServerDateTime.HasValue)
                        {
                            if (_visitScheduleListModel.ServerDateTime.Value.Date > _visitScheduleListModel.RouteToDate.Date)
                            {
                                await Application.Current.MainPage.DisplayAlert("Alert", "Check out time is mandatory", "OK");
                                // This return skips the popup close at the end of the try, so the
                                // popups are closed here.
                                if (Settings.Instance.IsPopupStackContains())
                                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                                return;
                            }
                        }
                        // On time: stamped with the device's current date and time.
                        detailsViewModel.IsCheckOutOnTime = true;
                        detailsViewModel.IsCheckOutSynchOnTime = true;
                        detailsViewModel.Date = DateTime.Now;
                    }

                    // Orders are sent as OrderItemsList, which holds one request per seller with
                    // its product details. The display rows of AddedItemsList go along as
                    // OrderDetailsList, the list a completed visit's orders are read back from.
                    detailsViewModel.StockDetailsList = AddStockDetailsWithStockList.ToList();
                    detailsViewModel.OrderItemsList = OrderItemsList.ToList();
                    detailsViewModel.OrderDetailsList = AddedItemsList.Select(i => new ClientOrderDetailsItemListModel { ProductId = i.ProductId, Item = i.ProductName, SellerName = i.SellerName, Quantity = i.Quantity }).ToList();
                    detailsViewModel.DiscussedItemList = DiscussedItemsList.ToList();
                    detailsViewModel.SampleProductList = SampleProductSelectedList.ToList();
                    detailsViewModel.GiftsList = GiftSelectedList.ToList();
                    // UploadPhotos is rebuilt from ListOfPhotos below, with Image holding base64
                    // data instead of a file path.
                    detailsViewModel.UploadPhotos = new List<UploadPhotosViewModel>();

                    // Creator and modifier are both the first stored profile's user.
                    detailsViewModel.CreatedBy = userData[0].UserId;
                    detailsViewModel.ModifiedBy = userData[0].UserId;

                    foreach (UploadPhotosViewModel item in ListOfPhotos)
                    {
                        // Each photo file is read whole and base64-encoded. A missing file throws
                        // into the catch, which closes the popups without sending.
                        var base64 = Convert.ToBase64String(File.ReadAllBytes(item.Image));

                        // The non-empty test only picks between appending and creating; since the
                        // list was just set empty, the first photo takes the create branch.
                        if (detailsViewModel.UploadPhotos != null && detailsViewModel.UploadPhotos.Count > 0)
                        {
                            detailsViewModel.UploadPhotos.Add(new UploadPhotosViewModel { ImageFileName = item.ImageFileName, Image = base64 });
                        }
                        else
                        {
                            detailsViewModel.UploadPhotos = new List<UploadPhotosViewModel>
                            {
                                new UploadPhotosViewModel { ImageFileName = item.ImageFileName, Image = base64 }
                            };
                        }
                    }

                    // The wrapper holds a list of check-outs; here it holds this one.
                    vistiDetails.checkOutVisitDetail = new List<CheckOutVisitViewModel>();
                    vistiDetails.checkOutVisitDetail.Add(detailsViewModel);
                    // Sending needs a stored token. Without one, nothing is sent or queued and
                    // only the popup close at the end runs.
                    if (userData != null && userData.Count != 0 && !string.IsNullOrEmpty(userData[0].Token))
                    {
                        // Location must be on for both online and offline check-out; otherwise the
                        // user is asked to enable it and nothing is sent.
                        if (DependencyService.Get<Interface.IGps>().GetGps())
                        {
                            if (ZenreVo.Helper.Settings.Instance.IsInternetAvailable())
                            {
                                // Posted with the token of the first stored profile.
                                var detailsResponse = await APIManager.Instance.CheckOutVisit(userData[0].Token, vistiDetails);
                                // Success is a response whose StatusCode equals
                                // StatusCode.Success. Anything else, a null response included,
                                // shows an error and leaves the page open.
                                if (detailsResponse != null && detailsResponse.StatusCode == (int)StatusCode.Success)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Good Job!", "Checked out successfully", "OK");
                                    // The flyout of the MasterDetailPage is closed before the
                                    // Detail navigation stack is popped.
                                    MasterDetailPage masterdetailspage = Application.Current.MainPage as MasterDetailPage;
                                    NavigationPage navPage = masterdetailspage.Detail as NavigationPage;
                                    masterdetailspage.IsPresented = false;
                                    // One page is popped when the visit's StatusId is
                                    // PendingForCheckOut or Completed, two pages otherwise.
                                    if (_visitScheduleListModel.StatusId == MyVisitStatus.PendingForCheckOut || _visitScheduleListModel.StatusId == MyVisitStatus.Completed)
                                        await navPage.PopAsync();
                                    else
                                    {
                                        await navPage.PopAsync();
                                        await navPage.PopAsync();
                                    }
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Error", "Unable to checked out", "OK");
                                }
                            }
                            else
                            {
                                // The cached visit is found by Id, falling back to MTPDetailsId
                                // when Id is 0. Example: Id 0 with MTPDetailsId 42 gives 42; Id 0
                                // with no MTPDetailsId gives 0; a non-zero Id is kept.
                                _visitScheduleListModel.Id = _visitScheduleListModel.Id == 0 ? _visitScheduleListModel.MTPDetailsId == null ? 0 : _visitScheduleListModel.MTPDetailsId.Value : _visitScheduleListModel.Id;
                                var myvisit = LocalManager<MyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST);

                                // Only the first cached entry's MyVisitsList is searched. When no
                                // visit matches, nothing is queued or saved and no message is
                                // shown.
                                var myvisittofind = myvisit[0].MyVisitsList.Where(v => v.Id == _visitScheduleListModel.Id).FirstOrDefault();
                                if (myvisittofind != null)
                                {
                                    // Assigned and follow-up visits, and any visit whose
                                    // IsAddedVisit is false, go to the CheckOutVisitViewModelSync
                                    // queue; the rest go to CheckOutAddedVisitViewModelSync.
                                    if (_visitScheduleListModel.VisiteTypeId == VisitTypeStatus.Assigned || _visitScheduleListModel.VisiteTypeId == VisitTypeStatus.FollowUp || !_visitScheduleListModel.IsAddedVisit)
                                    {
                                       
                                        // The visit may sit in the assigned, unassigned or
                                        // follow-up list, and each list may be null. The first
                                        // match in that order is marked completed and no longer
                                        // cancelable.
                                        var visittoupdatestatus = myvisittofind.VisitsList.AssignedVisits == null ? null : myvisittofind.VisitsList.AssignedVisits.Where(a => a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();

                                        var visittoupdatestatusForUnassign = myvisittofind.VisitsList.UnAssignedVisits == null ? null : myvisittofind.VisitsList.UnAssignedVisits.Where(a => a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();

                                        var visittoupdatestatusForFollowup = myvisittofind.VisitsList.FollowUpVisits == null ? null : myvisittofind.VisitsList.FollowUpVisits.Where(a => a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();

                                        if (visittoupdatestatus != null)
                                        {
                                            visittoupdatestatus.StatusId = MyVisitStatus.Completed;
                                            visittoupdatestatus.IsCancelable = false;
                                        }
                                        else if (visittoupdatestatusForUnassign != null)
                                        {
                                            visittoupdatestatusForUnassign.StatusId = MyVisitStatus.Completed;
                                            visittoupdatestatusForUnassign.IsCancelable = false;
                                        }
                                        else if (visittoupdatestatusForFollowup != null)
                                        {
                                            visittoupdatestatusForFollowup.StatusId = MyVisitStatus.Completed;
                                            visittoupdatestatusForFollowup.IsCancelable = false;
                                        }

                                        var listOfCOBeforeSync = LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync");
                                        // Queue ids rise from the last stored entry: an empty
                                        // queue gives 1, and a queue ending at BsonId 4 gives 5.
                                        vistiDetails.BsonId = listOfCOBeforeSync.Count() == 0 ? 1 : listOfCOBeforeSync.LastOrDefault().BsonId + 1;
                                        LocalManager<CheckOutVisitViewModelMain>.Instance.SaveData(vistiDetails, "CheckOutVisitViewModelSync");
                                    }
                                    else
                                    {
                                        // For an added visit, only the unassigned visits are
                                        // searched for the status update.
                                        var visittoupdatestatus = myvisittofind.VisitsList.UnAssignedVisits.Where(a => a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();
                                        if (visittoupdatestatus != null)
                                        {
                                            visittoupdatestatus.StatusId = MyVisitStatus.Completed;
                                            visittoupdatestatus.IsCancelable = false;
                                        }
                                        var listOfCOBeforeSync = LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync");
                                        vistiDetails.BsonId = listOfCOBeforeSync.Count() == 0 ? 1 : listOfCOBeforeSync.LastOrDefault().BsonId + 1;
                                        LocalManager<CheckOutVisitViewModelMain>.Instance.SaveData(vistiDetails, "CheckOutAddedVisitViewModelSync");
                                    }

                                    // The updated visit list is mapped to its local storage model
                                    // and saved back under MY_VISITLIST, so later reads return the
                                    // visit as completed.
                                    var store = AutoMapper.Mapper.Map<MyVisitOfflineDataModel, LocalModel.LocalMyVisitOfflineDataModel>(myvisit[0]);
                                    LocalManager<LocalModel.LocalMyVisitOfflineDataModel>.Instance.SaveData(store, Constants.MY_VISITLIST);
                                    LocalManager<MyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST);
                                    await Application.Current.MainPage.DisplayAlert("Good Job!", "Checked out successfully", "OK");
                                    MasterDetailPage masterdetailspage = Application.Current.MainPage as MasterDetailPage;
                                    NavigationPage navPage = masterdetailspage.Detail as NavigationPage;
                                    masterdetailspage.IsPresented = false;
                                    // Offline success also turns off the menu swipe gesture before
                                    // navigating back.
                                    masterdetailspage.IsGestureEnabled = false;
                                    if (_visitScheduleListModel.StatusId == MyVisitStatus.PendingForCheckOut || _visitScheduleListModel.StatusId == MyVisitStatus.Completed)
                                        await navPage.PopAsync();
                                    else
                                    {
                                        await navPage.PopAsync();
                                        await navPage.PopAsync();
                                    }

                                }
                            }
                        }
                        else
                        {
                            // A two-button DisplayAlert returns true for the first button, "Ok",
                            // which asks the GPS service to enable location.
                            if (await Application.Current.MainPage.DisplayAlert("Alert!!!", "Location services are not enabled on device. Enable now to move to CheckIn.", "Ok", "Cancel"))
                            {
                                DependencyService.Get<Interface.IGps>().EnableGps();
                            }
                        }
                    }
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Alert", "Minutes of meeting is mandatory", "OK");

                // Closes the loading popup on every path that reaches the end of the try,
                // including the missing-minutes alert.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                }

            }
            catch (Exception e)
            {
                // Any exception in the steps above only closes the popups; no message is shown.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
            }

        });

        #region Validation

        /// <summary>
        /// Validity comes from the base Errors collection: IsValid is true when it is empty, and
        /// ErrorsChanged is raised for the calling property's name, which CallerMemberName
        /// supplies.
        /// </summary>
        public override void ValidateProperty([CallerMemberName] string propertyName = null)
        {
            IsValid = !Errors.Any();
            RaiseErrorsChanged(propertyName);
        }

        #endregion

        #region API COLLECTION
        /// <summary>
        /// Loads the pick-list catalog for an open visit, from the API when online (caching it
        /// under "VisitDetailListModel") or from that cache offline, then sets up the order section
        /// for direct or other clients. Each list falls back to an empty collection when its source
        /// is null.
        /// </summary>
        private async void GetProdutsList()
        {
            try
            {
                // CategoryList starts empty, so the photo list has a collection to bind to before
                // any photo is added.
                CategoryList = new ObservableCollection<UploadPhotosViewModel>();
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup());
                if (userdata != null)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        var productsListResponse = await APIManager.Instance.GetProductsList(userdata.Token, userdata.UserId);
                        // Null Data leaves the lists unset and nothing is cached; the popup is
                        // still closed below.
                        if (productsListResponse.Data != null)
                        {
                            if (Settings.Instance.IsPopupStackContains())
                            {
                                await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                            }

                            AddStockDetailsList = productsListResponse.Data.ProductList != null ? new ObservableCollection<ProductListModel>(productsListResponse.Data.ProductList) : new ObservableCollection<ProductListModel>();
                            SellerNameListForAddItems = productsListResponse.Data.SellerList != null ? new ObservableCollection<SellerListModel>(productsListResponse.Data.SellerList) : new ObservableCollection<SellerListModel>();
                            ItemsListForAddItems = productsListResponse.Data.ProductList != null ? new ObservableCollection<ProductListModel>(productsListResponse.Data.ProductList) : new ObservableCollection<ProductListModel>();
                            ItemsListForDiscussedItem = productsListResponse.Data.DiscussedItemList != null ? new ObservableCollection<DropDownListModel>(productsListResponse.Data.DiscussedItemList) : new ObservableCollection<DropDownListModel>();
                            TypeListForDiscussedItem = productsListResponse.Data.DiscussedItemTypeList != null ? new ObservableCollection<DropDownListModel>(productsListResponse.Data.DiscussedItemTypeList) : new ObservableCollection<DropDownListModel>();
                            SampleProductsList = productsListResponse.Data.SampleProductList != null ? new ObservableCollection<DropDownListModel>(productsListResponse.Data.SampleProductList) : new ObservableCollection<DropDownListModel>();
                            GiftsListLocal = productsListResponse.Data.GiftList != null ? new ObservableCollection<DropDownListModel>(productsListResponse.Data.GiftList) : new ObservableCollection<DropDownListModel>();

                            // The whole catalog is saved so the offline branch can rebuild the
                            // same seven lists.
                            LocalManager<ProductsModel>.Instance.SaveData(productsListResponse.Data, "VisitDetailListModel");
                        }
                    }
                    else
                    {
                        // Offline, the first cached catalog is used.
                        var lstData = LocalManager<ProductsModel>.Instance.ReadListOfData("VisitDetailListModel").FirstOrDefault();
                        AddStockDetailsList = lstData.ProductList != null ? new ObservableCollection<ProductListModel>(lstData.ProductList) : new ObservableCollection<ProductListModel>();
                        SellerNameListForAddItems = lstData.SellerList != null ? new ObservableCollection<SellerListModel>(lstData.SellerList) : new ObservableCollection<SellerListModel>();
                        ItemsListForAddItems = lstData.ProductList != null ? new ObservableCollection<ProductListModel>(lstData.ProductList) : new ObservableCollection<ProductListModel>();
                        ItemsListForDiscussedItem = lstData.DiscussedItemList != null ? new ObservableCollection<DropDownListModel>(lstData.DiscussedItemList) : new ObservableCollection<DropDownListModel>();
                        TypeListForDiscussedItem = lstData.DiscussedItemTypeList != null ? new ObservableCollection<DropDownListModel>(lstData.DiscussedItemTypeList) : new ObservableCollection<DropDownListModel>();
                        SampleProductsList = lstData.SampleProductList != null ? new ObservableCollection<DropDownListModel>(lstData.SampleProductList) : new ObservableCollection<DropDownListModel>();
                        GiftsListLocal = lstData.GiftList != null ? new ObservableCollection<DropDownListModel>(lstData.GiftList) : new ObservableCollection<DropDownListModel>();
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }
                    }
                }
                // With no catalog from the server or no stored profile, the loading popup is
                // still up.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                // Direct clients order through depots: the depot picker is shown and the seller is
                // preset. Other clients see the plain quantity entry and no depot picker.
                if(Convert.ToBoolean(_visitScheduleListModel.IsDirectClient))
                {
                    IsDepotVisible = true;
                    IsOnlyQuantityVisible = false;
                    var cliendDataLocal = LocalManager<ClientListModel>.Instance.ReadListOfData("ClientList");
                    if (SellerNameListForAddItems != null)
                    {
                        // The client's record is looked up in the cached ClientList by ClientId.
                        var clientData = cliendDataLocal.Where(s => s.Value == _visitScheduleListModel.ClientId).FirstOrDefault();
                        // Preselects the first seller flagged IsWellalor. Its setter clears the
                        // item, and OpenSellerPopUpCommand then refuses to change that seller, so
                        // direct clients stay locked to it.
                        SelectedSellerNameForAddItem = SellerNameListForAddItems.Where(x => x.IsWellalor == true).FirstOrDefault();
                        // Depots are built only when both the client's area divisions and the
                        // user's depots are present; otherwise AreaDepoIntersectedList and
                        // ClientAreaDepoList stay unset.
                        if (clientData.AreaDivisionList != null && clientData.AreaDivisionList.Count() > 0 && UserAreaDepoList != null && UserAreaDepoList.Count() > 0)
                        {
                            // Intersect keeps the user's depot records, with their DepotId and
                            // DepoCode, whose AreaId and DivisionId pair occurs among the
                            // client's, using AreaDivisionComparer for the pair equality. Example:
                            // user depots at (A1, D1), (A1, D2) and (A2, D1) against client pairs
                            // (A1, D1) and (A2, D3) leave only the (A1, D1) depot. Intersect also
                            // yields distinct results, so a second user depot with the same pair
                            // is dropped.
                            AreaDepoIntersectedList = new ObservableCollection<AreaDepoModel>(ClientAreaDepoList = UserAreaDepoList.Intersect(
                                clientData.AreaDivisionList.Select(s =>
                                new AreaDepoModel
                                {
                                    AreaId = s.AreaId,
                                    DivisionId = s.DivisionId
                                }), new AreaDivisionComparer()).ToList());
                        }
                    }
                }
                else
                {
                    IsDepotVisible = false;
                    IsOnlyQuantityVisible = true;
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                // Errors are written to the console after the popups are closed; the lists stay as
                // they were.
                Console.Write("ERROR AT VisitDetailViewModel");
                Console.Write("ERROR AT VisitDetailViewModel" + e);
            }
        }
        /// <summary>
        /// Loads the recorded check-out of a completed visit into the display rows: from the API
        /// when online, else from the check-out queued offline. Each loaded row gets IsAddVisible,
        /// which is false in this mode.
        /// </summary>
        public async void GetCompletedVisitDetails()
        {
            try
            {
                // A popup already on top is closed before the loading popup is pushed.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                }
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    var userData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                    if (userData != null && userData.Count != 0)
                    {
                        var detailsResponse = await APIManager.Instance.GetVisitDetailsApi(userData[0].Token, _visitScheduleListModel.VisitId);
                        if (detailsResponse.Data != null)
                        {
                            detailsViewModel.MOM = MinutesOfMeetingsText = detailsResponse.Data.MOM;
                            // A missing follow-up date is shown as now rather than left empty.
                            detailsViewModel.FollowUpDate = FollowUpDate = detailsResponse.Data.FollowUpDate == null ? DateTime.Now : detailsResponse.Data.FollowUpDate.Value.Date;

                            detailsViewModel.UploadPhotos = detailsResponse.Data.UploadPhotos;
                            detailsViewModel.Time = EndTime = detailsResponse.Data.CheckOutTime == null ? DateTime.Now.TimeOfDay : detailsResponse.Data.CheckOutTime.Value.TimeOfDay;
                            // Late check-out is the inverse of the recorded IsCheckOutOnTime; if
                            // that flag holds null, Convert.ToBoolean reads it as false and the
                            // visit shows as late.
                            IsLateCheckOut = Convert.ToBoolean(detailsResponse.Data.IsCheckOutOnTime) ? false : true;
                            detailsResponse.Data.VisitId = _visitScheduleListModel.VisitId;
                            
                            // Each recorded list is loaded only when present and non-empty;
                            // otherwise its section shows the no-data flag instead of rows.
                            if (detailsResponse.Data.StockDetailsList != null && detailsResponse.Data.StockDetailsList.Count() != 0)
                            {
                                AddStockDetailsWithStockList = new ObservableCollection<StockDetailsViewModel>(detailsResponse.Data.StockDetailsList);
                                // A Select with a side-effecting lambda runs only when enumerated;
                                // the trailing ToList forces it, so each row's IsAddVisible is
                                // set.
                                AddStockDetailsWithStockList.Select(s =>
                                {
                                    s.IsAddVisible = IsAddVisible;
                                    return s;
                                }).ToList();
                                AddStockDetailsListHeight = AddStockDetailsWithStockList.Count * 50 + 74;
                                IsAddStockDetailsSelectedListVisible = true;
                                IsNoDataFoundAddStock = false;
                            }
                            else
                            {
                                IsAddStockDetailsSelectedListVisible = false;
                                IsNoDataFoundAddStock = true;
                            }
                            if (detailsResponse.Data.OrderDetailsList != null && detailsResponse.Data.OrderDetailsList.Count() != 0)
                            {
                                // Order rows are rebuilt from OrderDetailsList with the seller,
                                // the product name and the quantity; no product id is set here.
                                AddedItemsList = new ObservableCollection<ItemViewModel>();
                                foreach (var item in detailsResponse.Data.OrderDetailsList)
                                {
                                    AddedItemsList.Add(new ItemViewModel
                                    {
                                        SellerName = item.SellerName,
                                        IsAddVisible = IsAddVisible,
                                        ProductName = item.Item,
                                        Quantity =Convert.ToDecimal(item.Quantity)
                                    });
                                }
                                AddedItemsList.Select(s =>
                                {
                                    s.IsAddVisible = IsAddVisible;
                                    return s;
                                }).ToList();
                                AddItemListHeight = AddedItemsList.Count * 50 + 74;
                                IsAddItemSelectedListVisible = true;
                                IsNoDataFoundAddItem = false;
                            }
                            else
                            {
                                IsAddItemSelectedListVisible = false;
                                IsNoDataFoundAddItem = true;
                            }
                            if (detailsResponse.Data.DiscussedItemList != null && detailsResponse.Data.DiscussedItemList.Count() != 0)
                            {
                                DiscussedItemsList = new ObservableCollection<DiscussedItemViewModel>(detailsResponse.Data.DiscussedItemList);
                                DiscussedItemsList.Select(s =>
                                {
                                    s.IsAddVisible = IsAddVisible;
                                    return s;
                                }).ToList();
                                DiscussedItemListHeight = DiscussedItemsList.Count * 50 + 74;
                                IsDiscussedItemSelectedListVisible = true;
                                IsNoDataFoundDiscussedItem = false;
                            }
                            else
                            {
                                IsDiscussedItemSelectedListVisible = false;
                                IsNoDataFoundDiscussedItem = true;
                            }

                            if (detailsResponse.Data.SampleProductList != null && detailsResponse.Data.SampleProductList.Count() != 0)
                            {
                                SampleProductSelectedList = new ObservableCollection<SampleProductViewModel>(detailsResponse.Data.SampleProductList);
                                SampleProductSelectedList.Select(s =>
                                {
                                    s.IsAddVisible = IsAddVisible;
                                    return s;
                                }).ToList();
                                SampleProdutSelectedListHeight = SampleProductSelectedList.Count * 50 + 74;
                                IsSampleProductSelectedListVisible = true;
                                IsNoDataFoundSampleProduct = false;
                            }
                            else
                            {
                                IsSampleProductSelectedListVisible = false;
                                IsNoDataFoundSampleProduct = true;
                            }

                            if (detailsResponse.Data.GiftsList != null && detailsResponse.Data.GiftsList.Count() != 0)
                            {
                                GiftSelectedList = new ObservableCollection<GiftsViewModel>(detailsResponse.Data.GiftsList);
                                GiftSelectedList.Select(s =>
                                {
                                    s.IsAddVisible = IsAddVisible;
                                    return s;
                                }).ToList();
                                GiftSelectedListHeight = GiftSelectedList.Count * 50 + 74;
                                IsGiftsSelectedListVisible = true;
                                IsNoDataFoundGift = false;
                            }
                            else
                            {
                                IsGiftsSelectedListVisible = false;
                                IsNoDataFoundGift = true;
                            }

                            // Recorded photos come as UploadPhotosViewModel items and go straight
                            // into CategoryList; ListOfPhotos stays empty in this mode.
                            if (detailsResponse.Data.UploadPhotos != null && detailsResponse.Data.UploadPhotos.Count() != 0)
                            {
                                CategoryList = new ObservableCollection<UploadPhotosViewModel>(detailsResponse.Data.UploadPhotos);
                                CategoryList.Select(s =>
                                {
                                    s.IsAddVisible = IsAddVisible;
                                    return s;
                                }).ToList();
                                IsNoDataFoundCategoryList = false;
                            }
                            else
                            {
                                IsNoDataFoundCategoryList = true;
                            }
                            // A late check-out shows the recorded check-out time, or the current
                            // time of day when none was recorded.
                            if (Convert.ToBoolean(detailsResponse.Data.IsCheckOutOnTime))
                            {
                                LateCheckOutIcon = "BlueUnSelectedCheckBox.png";
                                IsEndTimeDisable = true;
                                IsEndTimeEnable = false;
                            }
                            else
                            {
                                LateCheckOutIcon = "BlueSelectedCheckBox.png";
                                IsEndTimeDisable = false;
                                IsEndTimeEnable = true;
                                EndTime = detailsResponse.Data.CheckOutTime == null ? DateTime.Now.TimeOfDay : detailsResponse.Data.CheckOutTime.Value.TimeOfDay;
                            }

                        }
                    }
                }
                else
                {
                    // Offline, the queue is chosen by the same rule CheckOutCommand used when it
                    // queued the visit: CheckOutVisitViewModelSync for assigned, follow-up and
                    // non-added visits, CheckOutAddedVisitViewModelSync for the rest.
                    var queuedCheckOuts = _visitScheduleListModel.VisiteTypeId == VisitTypeStatus.Assigned || _visitScheduleListModel.VisiteTypeId == VisitTypeStatus.FollowUp || !_visitScheduleListModel.IsAddedVisit ? LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync") : LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync");
                    // Queue entries are matched by the VisitId of their first detail, which
                    // CheckOutCommand sets as the only detail.
                    var data = queuedCheckOuts.Where(s => s.checkOutVisitDetail[0].VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();
                    if(data!=null)
                    {
                        detailsViewModel.MOM = MinutesOfMeetingsText = data.checkOutVisitDetail[0].MOM;
                        // Here the follow-up date is shown as it was queued, null included.
                        detailsViewModel.FollowUpDate = FollowUpDate = data.checkOutVisitDetail[0].FollowUpDate;
                        // Queued photos hold base64 data in Image, as CheckOutCommand encoded
                        // them.
                        detailsViewModel.UploadPhotos = data.checkOutVisitDetail[0].UploadPhotos;
                        detailsViewModel.Time = EndTime = EndTime;

                        // The offline load mirrors the online branch list by list, reading the
                        // queued payload's first detail.
                        if (data.checkOutVisitDetail[0].StockDetailsList != null && data.checkOutVisitDetail[0].StockDetailsList.Count() != 0)
                        {
                            AddStockDetailsWithStockList = new ObservableCollection<StockDetailsViewModel>(data.checkOutVisitDetail[0].StockDetailsList);
                            AddStockDetailsWithStockList.Select(s =>
                            {
                                s.IsAddVisible = IsAddVisible;
                                return s;
                            }).ToList();
                            AddStockDetailsListHeight = AddStockDetailsWithStockList.Count * 50 + 74;
                            IsAddStockDetailsSelectedListVisible = true;
                        }
                        else
                        {
                            IsAddStockDetailsSelectedListVisible = false;
                            IsNoDataFoundAddStock = true;
                        }
                        if (data.checkOutVisitDetail[0].OrderDetailsList != null && data.checkOutVisitDetail[0].OrderDetailsList.Count() != 0)
                        {
                            AddedItemsList = new ObservableCollection<ItemViewModel>();
                            foreach (var item in data.checkOutVisitDetail[0].OrderDetailsList)
                            {
                                // Queued order rows keep ProductId, which CheckOutCommand copied
                                // into OrderDetailsList.
                                AddedItemsList.Add(new ItemViewModel
                                {
                                    SellerName = item.SellerName,
                                    IsAddVisible = IsAddVisible,
                                    ProductId = item.ProductId.Value,
                                    ProductName = item.Item,
                                    Quantity = Convert.ToDecimal(item.Quantity)
                                });
                            }
                            // Same height rule as the other lists. Example: four order rows give
                            // 274.
                            AddItemListHeight = AddedItemsList.Count * 50 + 74;
                            IsAddItemSelectedListVisible = true;
                        }
                        else
                        {
                            IsAddItemSelectedListVisible = false;
                            IsNoDataFoundAddItem = true;
                        }
                        if (data.checkOutVisitDetail[0].DiscussedItemList != null && data.checkOutVisitDetail[0].DiscussedItemList.Count() != 0)
                        {
                            DiscussedItemsList = new ObservableCollection<DiscussedItemViewModel>(data.checkOutVisitDetail[0].DiscussedItemList);
                            DiscussedItemsList.Select(s =>
                            {
                                s.IsAddVisible = IsAddVisible;
                                return s;
                            }).ToList();
                            DiscussedItemListHeight = DiscussedItemsList.Count * 50 + 74;
                            IsDiscussedItemSelectedListVisible = true;
                        }
                        else
                        {
                            IsDiscussedItemSelectedListVisible = false;
                            IsNoDataFoundDiscussedItem = true;
                        }

                        if (data.checkOutVisitDetail[0].SampleProductList != null && data.checkOutVisitDetail[0].SampleProductList.Count() != 0)
                        {
                            SampleProductSelectedList = new ObservableCollection<SampleProductViewModel>(data.checkOutVisitDetail[0].SampleProductList);
                            SampleProductSelectedList.Select(s =>
                            {
                                s.IsAddVisible = IsAddVisible;
                                return s;
                            }).ToList();
                            SampleProdutSelectedListHeight = SampleProductSelectedList.Count * 50 + 74;
                            IsSampleProductSelectedListVisible = true;
                        }
                        else
                        {
                            IsSampleProductSelectedListVisible = false;
                            IsNoDataFoundSampleProduct = true;
                        }

                        if (data.checkOutVisitDetail[0].GiftsList != null && data.checkOutVisitDetail[0].GiftsList.Count() != 0)
                        {
                            GiftSelectedList = new ObservableCollection<GiftsViewModel>(data.checkOutVisitDetail[0].GiftsList);
                            GiftSelectedList.Select(s =>
                            {
                                s.IsAddVisible = IsAddVisible;
                                return s;
                            }).ToList();
                            GiftSelectedListHeight = GiftSelectedList.Count * 50 + 74;
                            IsGiftsSelectedListVisible = true;
                        }
                        else
                        {
                            IsGiftsSelectedListVisible = false;
                            IsNoDataFoundGift = true;
                        }

                        if (data.checkOutVisitDetail[0].UploadPhotos != null && data.checkOutVisitDetail[0].UploadPhotos.Count() != 0)
                        {
                            CategoryList = new ObservableCollection<UploadPhotosViewModel>(data.checkOutVisitDetail[0].UploadPhotos);
                            CategoryList.Select(s =>
                            {
                                s.IsAddVisible = IsAddVisible;
                                return s;
                            }).ToList();
                        }
                        else
                        {
                            IsNoDataFoundCategoryList = true;
                        }
                        // As online, the late check-out state follows IsCheckOutOnTime, and a late
                        // visit shows the queued check-out time or the current time when none was
                        // queued.
                        if (Convert.ToBoolean(data.checkOutVisitDetail[0].IsCheckOutOnTime))
                        {
                            LateCheckOutIcon = "BlueUnSelectedCheckBox.png";
                            IsEndTimeDisable = true;
                            IsEndTimeEnable = false;
                        }
                        else
                        {
                            LateCheckOutIcon = "BlueSelectedCheckBox.png";
                            IsEndTimeDisable = false;
                            IsEndTimeEnable = true;
                            EndTime = data.checkOutVisitDetail[0].CheckOutTime == null ? DateTime.Now.TimeOfDay : data.checkOutVisitDetail[0].CheckOutTime.Value.TimeOfDay;
                        }
                    }
                  
                }
                // Closes the loading popup after either branch.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.Write("ERROR AT VisitDetailViewModel");
                Console.Write("ERROR AT VisitDetailViewModel" + e);
            }
        }

        /// <summary>
        /// The visit this page shows. Its dates, ids, type and status flags drive the page mode,
        /// late check-out, the order requests and offline queuing.
        /// </summary>
        public VisitScheduleListModel _visitScheduleListModel { get; set; }


        #endregion

        /// <summary>
        /// Equality on the AreaId and DivisionId pair, used by the depot intersection. The hash
        /// uses DivisionId alone, which stays consistent because equal pairs share it; pairs in
        /// different areas with the same division land in one bucket and are then told apart by
        /// Equals.
        /// </summary>
        public class AreaDivisionComparer : IEqualityComparer<AreaDepoModel>
        {
            public bool Equals(AreaDepoModel x, AreaDepoModel y)
            {
                return x.AreaId == y.AreaId && x.DivisionId == y.DivisionId;
            }

            public int GetHashCode(AreaDepoModel obj)
            {
                return obj.DivisionId.GetHashCode();
            }
        }
    }
}
