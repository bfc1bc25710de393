/*
 * Builds the product counting page in code. The upper grid shows the product summary, three stock
 * figures, box, per-box and single count entries, the counted quantity, a memo and a busy
 * indicator. The lower grid holds the tappable product image and the product, bar and maker codes.
 * Small static helpers make captioned frames and set grid cells. Handlers are attached as each
 * control is created. Every colour, size and margin is read from application resources, so those
 * must be loaded before InitializeComponent runs.
 */
using MySqlConnector;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    public class UnitData
    {
        public int CD { get; set; }
        public string UnitName { get; set; }
    }

    public class MasterCodeData
    {
        public string MasterCode { get; set; }
        public string MasterName { get; set; }
    }

    /// <summary>
    /// The members are lower-case, unlike the other data holders here; a binding or lookup must use
    /// these exact names.
    /// </summary>
    public class ProdImageData
    {
        public string name { get; set; }
        public string image { get; set; }
    }

    public partial class Act_Product : ContentPage
    {
        /// <summary>
        /// These fields are assigned only in InitializeComponent, so they stay null until it has
        /// run.
        /// </summary>
        private Grid G_1;
        private Label L_Title1;
        private Label L_Prodname;
        private Label L_Maincategory;
        private Label L_Brand;
        private Label L_AllQ;
        private Label L_MainQ;
        private Label L_MYQ;
        private Entry E_Box;
        private Entry E_BoxBulk;
        private Entry E_Bulk;
        private Label L_Q;
        private Button B_OKThan;
        private Entry E_Memo;
        private ActivityIndicator activityIndicator;
        private Grid G_2;
        private Image I_Img;
        private Label L_Prodcode;
        private Label L_Barcode;
        private Frame F_Shape;
        private Label L_Speccode;

        /// <summary>
        /// The two save buttons both raise Insert_Clicked, and only B_OKThan has a StyleId. The
        /// activity indicator spans all six rows and three columns, and InputTransparent lets taps
        /// reach the controls beneath it.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var header = new StackLayout { VerticalOptions = LayoutOptions.Start };
            header.Children.Add(new CommonPage.HeaderNavigationBar());

            // Upper grid: title, product summary, stock and count input
            G_1 = new Grid
            {
                StyleId = "G_1",
                HeightRequest = 300,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            G_1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            G_1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            G_1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });
            G_1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            G_1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            G_1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });

            L_Title1 = new Label
            {
                StyleId = "L_Title1",
                Text = "수집 또는 포장 타이틀",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = Resource<double>("InputHeight"),
                MinimumHeightRequest = Resource<double>("InputHeight"),
                TextColor = Color.White
            };
            L_Title1.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            G_1.Children.Add(Place(L_Title1, 0, 0, 1, 3));

            L_Prodname = CreateCenteredLabel("L_Prodname");
            L_Prodname.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            L_Maincategory = CreateCenteredLabel("L_Maincategory");
            L_Maincategory.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            L_Brand = CreateCenteredLabel("L_Brand");
            var summaryStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            summaryStack.Children.Add(L_Prodname);
            summaryStack.Children.Add(L_Maincategory);
            summaryStack.Children.Add(L_Brand);
            var summaryFrame = new Frame { BorderColor = Resource<Color>("TopColor1"), Content = summaryStack };
            G_1.Children.Add(Place(summaryFrame, 1, 0, 1, 3));

            L_AllQ = CreateCenteredLabel("L_AllQ");
            G_1.Children.Add(Place(CreateFieldFrame("BotColor1", "전체재고", CreateDynamicUnderline(), L_AllQ), 2, 0));
            L_MainQ = CreateCenteredLabel("L_MainQ");
            G_1.Children.Add(Place(CreateFieldFrame("BotColor1", "본사재고", CreateDynamicUnderline(), L_MainQ), 2, 1));
            L_MYQ = CreateCenteredLabel("L_MYQ");
            G_1.Children.Add(Place(CreateFieldFrame("BotColor1", "선택매장재고", CreateDynamicUnderline(), L_MYQ), 2, 2));

            E_Box = CreateNumberEntry("E_Box", "박스 수량");
            G_1.Children.Add(Place(CreateFieldFrame("TopColor1", "계산-박스수", CreateStaticUnderline(), E_Box), 3, 0));
            E_BoxBulk = CreateNumberEntry("E_BoxBulk", "입수량");
            G_1.Children.Add(Place(CreateFieldFrame("TopColor1", "계산-입수량", CreateStaticUnderline(), E_BoxBulk), 3, 1));
            E_Bulk = CreateNumberEntry("E_Bulk", "단품 수량");
            G_1.Children.Add(Place(CreateFieldFrame("TopColor1", "계산-단품수", CreateStaticUnderline(), E_Bulk), 3, 2));

            var saveAndScanButton = new Button { Text = "저장 후 스캔", CornerRadius = 5 };
            saveAndScanButton.Clicked += Insert_Clicked;
            G_1.Children.Add(Place(saveAndScanButton, 4, 0));

            L_Q = new Label
            {
                StyleId = "L_Q",
                Text = "입력수량",
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Beige
            };
            G_1.Children.Add(Place(CreateFieldFrame("TopColor1", "실사 수량", CreateStaticUnderline(), L_Q), 4, 1));

            B_OKThan = new Button { StyleId = "B_OKThan", Text = "저장", CornerRadius = 5 };
            B_OKThan.Clicked += Insert_Clicked;
            G_1.Children.Add(Place(B_OKThan, 4, 2));

            E_Memo = new Entry
            {
                StyleId = "E_Memo",
                Placeholder = "메모입력",
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Text
            };
            G_1.Children.Add(Place(CreateFieldFrame("TopColor1", "메모", CreateStaticUnderline(), E_Memo), 5, 0, 1, 3));

            activityIndicator = new ActivityIndicator
            {
                StyleId = "activityIndicator",
                IsRunning = false,
                InputTransparent = true
            };
            G_1.Children.Add(Place(activityIndicator, 0, 0, 6, 3));

            // Lower grid: product image and codes
            G_2 = new Grid
            {
                StyleId = "G_2",
                Margin = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            G_2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            G_2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            G_2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            I_Img = new Image
            {
                StyleId = "I_Img",
                Aspect = Aspect.AspectFit,
                HeightRequest = Resource<double>("PImageSize"),
                MinimumHeightRequest = Resource<double>("PImageSize")
            };
            var imageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            imageTap.Tapped += Tapped_Img;
            I_Img.GestureRecognizers.Add(imageTap);
            G_2.Children.Add(Place(I_Img, 0, 0, 3, 2));

            L_Prodcode = CreateCodeLabel("L_Prodcode");
            G_2.Children.Add(Place(CreateFieldFrame("TopColor1", "품목코드", CreateStaticUnderline(), L_Prodcode), 0, 2, 1, 2));
            L_Barcode = CreateCodeLabel("L_Barcode");
            G_2.Children.Add(Place(CreateFieldFrame("TopColor1", "바코드", CreateStaticUnderline(), L_Barcode), 1, 2, 1, 2));
            L_Speccode = CreateCodeLabel("L_Speccode");
            F_Shape = CreateFieldFrame("TopColor1", "제조사코드", CreateStaticUnderline(), L_Speccode);
            F_Shape.StyleId = "F_Shape";
            G_2.Children.Add(Place(F_Shape, 2, 2, 1, 2));

            var root = new StackLayout { Margin = Resource<Thickness>("PageMargin") };
            root.Children.Add(header);
            root.Children.Add(G_1);
            root.Children.Add(G_2);
            Content = root;
        }

        private static T Resource<T>(string key)
        {
            // The value must already be stored as T, because unboxing a double resource as an int,
            // or the reverse, throws. Only application-level resources are read, so every key must
            // be defined there before this page is built.
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns the view so it can be passed straight into Children.Add. Spans default to one
        /// cell.
        /// </summary>
        private static T Place<T>(T view, int row, int column, int rowSpan = 1, int columnSpan = 1) where T : View
        {
            // All four values are set on every call, so a span left from an earlier placement is
            // reset to the given value.
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
            return view;
        }

        /// <summary>
        /// Produces the small bold heading that sits above the underline in each field frame.
        /// </summary>
        private static Label CreateCaption(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
        }

        /// <summary>
        /// Centres the text both ways; the stock labels use it directly, and CreateCodeLabel builds
        /// on it.
        /// </summary>
        private static Label CreateCenteredLabel(string styleId)
        {
            return new Label
            {
                StyleId = styleId,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        private static Label CreateCodeLabel(string styleId)
        {
            var label = CreateCenteredLabel(styleId);
            // CenterAndExpand lets the code label take the frame's spare height and keep its text
            // in the middle.
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            return label;
        }

        private static BoxView CreateDynamicUnderline()
        {
            var underline = new BoxView { HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill };
            // Follows later changes to "DynamicColor"; the static underline reads "TopColor1"
            // once, when it is created.
            underline.SetDynamicResource(BoxView.ColorProperty, "DynamicColor");
            return underline;
        }

        private static BoxView CreateStaticUnderline()
        {
            // Reads "TopColor1" once, so a later resource change does not recolour it.
            return new BoxView
            {
                Color = Resource<Color>("TopColor1"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };
        }

        /// <summary>
        /// Pass a new underline on every call, because a view can sit in only one layout.
        /// </summary>
        private static Frame CreateFieldFrame(string borderColorKey, string caption, BoxView underline, View value)
        {
            // The children stack top to bottom: caption, underline, then the value view.
            var stack = new StackLayout();
            stack.Children.Add(CreateCaption(caption));
            stack.Children.Add(underline);
            stack.Children.Add(value);
            // The border colour is read once from the given key, for example "BotColor1" for the
            // stock frames and "TopColor1" for the input frames.
            return new Frame { BorderColor = Resource<Color>(borderColorKey), Content = stack };
        }

        /// <summary>
        /// Not static, because it attaches this page's handlers.
        /// </summary>
        private Entry CreateNumberEntry(string styleId, string placeholder)
        {
            var entry = new Entry
            {
                StyleId = styleId,
                Placeholder = placeholder,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric
            };
            // Leaving the entry raises Entry_Unfocused.
            entry.Unfocused += Entry_Unfocused;
            // Every numeric entry, not only the box entry, shares this Completed handler, and each
            // one also raises Unfocused.
            entry.Completed += E_Box_Completed;
            return entry;
        }
    }
}
