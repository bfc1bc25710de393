/*
 * Builds the page's whole view tree in code on a nine-row star grid under the shared header bar,
 * wiring the three numeric entries, the complete button and the image tap to this page's handlers.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Update_WHQ : ContentPage
    {
        private Button B_Complete;
        private Entry E_Box, E_BoxBulk, E_Bulk;
        private Image I_Image;
        private Label L_Barcode, L_Brand, L_Checkq, L_Koreaname, L_Maincategory, L_Prodcode, L_Prodname, L_SaveQ, L_Speccode, L_Worker;

        public Update_WHQ()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws unless the app resources define every key cast here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = Application.Current.Resources;
            double inputHeight = (double)resources["InputHeight"];
            double imageSize = (double)resources["PImageSize"];
            Color topColor = (Color)resources["TopColor1"];

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var grid = new Grid();
            foreach (double height in new[] { 0.6, 2.7, 2, 1.5, 2, 2, 2, 2, 2 })
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, GridUnitType.Star) });
            }

            void Place(View view, int row, int column, int columnSpan, int rowSpan = 1)
            {
                Grid.SetRow(view, row);
                Grid.SetRowSpan(view, rowSpan);
                Grid.SetColumn(view, column);
                Grid.SetColumnSpan(view, columnSpan);
                grid.Children.Add(view);
            }

            Entry CreateCalcEntry(string placeholder, EventHandler completed)
            {
                var entry = new Entry
                {
                    Placeholder = placeholder,
                    ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                entry.Completed += completed;
                entry.Unfocused += Entry_Unfocused;
                return entry;
            }

            void AddCalcFrame(string title, Entry entry, int column)
            {
                var line = new BoxView { HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill };
                line.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
                var frame = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Label
                            {
                                Text = title,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                FontAttributes = FontAttributes.Bold
                            },
                            line,
                            entry
                        }
                    }
                };
                frame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
                Place(frame, 1, column, 1);
            }

            Label CreateCountLabel(NamedSize size)
            {
                return new Label
                {
                    FontSize = Device.GetNamedSize(size, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
            }

            void AddCountFrame(string title, int row, int column, int columnSpan, params Label[] values)
            {
                var content = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = title,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        },
                        new BoxView { Color = Color.DarkRed, HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill }
                    }
                };
                foreach (Label value in values)
                {
                    content.Children.Add(value);
                }
                var frame = new Frame { BorderColor = Color.DarkRed, CornerRadius = 5, Content = content };
                Place(frame, row, column, columnSpan);
            }

            Label CreateInfoLabel()
            {
                return new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
            }

            void AddInfoFrame(string title, Label value, int row, int column, int columnSpan)
            {
                var frame = new Frame
                {
                    BorderColor = topColor,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new Label
                            {
                                Text = title,
                                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                                FontAttributes = FontAttributes.Bold
                            },
                            new BoxView { Color = topColor, HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill },
                            value
                        }
                    }
                };
                Place(frame, row, column, columnSpan);
            }

            var titleLabel = new Label
            {
                Text = "재고조사 - 실사 수량 수정",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = inputHeight,
                MinimumHeightRequest = inputHeight
            };
            titleLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            Place(titleLabel, 0, 0, 4);

            E_Box = CreateCalcEntry("박스 수", E_Box_Completed);
            AddCalcFrame("계산 - 박스수", E_Box, 0);

            E_BoxBulk = CreateCalcEntry("입수량", E_BoxBulk_Completed);
            AddCalcFrame("계산 - 입수량", E_BoxBulk, 1);

            E_Bulk = CreateCalcEntry("단품수", E_Bulk_Completed);
            AddCalcFrame("계산 - 단품수", E_Bulk, 2);

            L_SaveQ = CreateCountLabel(NamedSize.Title);
            L_SaveQ.TextColor = Color.DarkRed;
            L_Worker = CreateCountLabel(NamedSize.Small);
            AddCountFrame("입력된 수량", 1, 3, 1, L_SaveQ, L_Worker);

            L_Checkq = CreateCountLabel(NamedSize.Title);
            L_Checkq.TextColor = Color.DarkRed;
            AddCountFrame("추가(입력)수량", 2, 0, 2, L_Checkq);

            B_Complete = new Button
            {
                Text = "완료",
                FontAttributes = FontAttributes.Bold
            };
            B_Complete.Clicked += B_Complete_Clicked;
            B_Complete.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            Place(B_Complete, 2, 2, 2);

            L_Brand = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Maincategory = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
            };
            var brandFrame = new Frame
            {
                BorderColor = topColor,
                Content = new StackLayout { Children = { L_Brand, L_Maincategory } }
            };
            Place(brandFrame, 3, 0, 4);

            I_Image = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = imageSize,
                MinimumHeightRequest = imageSize
            };
            var imageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            imageTap.Tapped += Tapped_Img;
            I_Image.GestureRecognizers.Add(imageTap);
            Place(I_Image, 4, 0, 2, 3);

            L_Prodcode = CreateInfoLabel();
            AddInfoFrame("품목코드", L_Prodcode, 4, 2, 2);

            L_Barcode = CreateInfoLabel();
            AddInfoFrame("바코드", L_Barcode, 5, 2, 2);

            L_Speccode = CreateInfoLabel();
            AddInfoFrame("제조사코드", L_Speccode, 6, 2, 2);

            L_Prodname = CreateInfoLabel();
            AddInfoFrame("품목명", L_Prodname, 7, 0, 4);

            L_Koreaname = CreateInfoLabel();
            AddInfoFrame("한글명", L_Koreaname, 8, 0, 4);

            Content = new StackLayout
            {
                Margin = (Thickness)resources["PageMargin"],
                Children =
                {
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Start,
                        Children = { new CommonPage.HeaderNavigationBar() }
                    },
                    new StackLayout { Children = { grid } }
                }
            };
        }
    }
}
