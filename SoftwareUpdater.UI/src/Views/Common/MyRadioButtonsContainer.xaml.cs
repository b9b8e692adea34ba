/*
 * Draws a row or column of radio options from a comma-separated Options string and reports the
 * chosen index through OnOptionChanged. Each option is a small grid holding a tappable image and a
 * coloured label. Every settable property stores its value and calls CreateGrid, which does
 * nothing until the options, orientation, text colour and both image sources are present. The
 * properties can therefore be set in any order, and the layout appears when the last one arrives.
 * Each later change rebuilds all the children and puts the check back on option 0. A tap on an
 * image reads its index from ClassId and goes through SelectOption, which swaps the image sources
 * and raises the event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SoftwareUpdater.UI.Views.Common
{
    public partial class MyRadioButtonsContainer : Grid
    {
        public event Action<int> OnOptionChanged;

        /// <summary>
        /// The bindable value only feeds the Options property through OptionsChanged. The getter
        /// returns the private field, so a null binding value keeps the old options.
        /// </summary>
        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(string), typeof(MyRadioButtonsContainer), "", BindingMode.TwoWay, propertyChanged: OptionsChanged);

        private StackOrientation? _orientation;
        private string _options;
        private string _optionTextColorHex;
        private string _imageCheckedSource;
        private string _imageUncheckedSource;

        private string[] _optionStrings;
        /// <summary>
        /// Index of the option whose image is currently checked. It is set to 0 on every rebuild
        /// because option 0 is drawn checked, and SelectOption compares against it to skip repeat
        /// selections.
        /// </summary>
        private short _lastOptionSelected;

        public static readonly BindableProperty OptionTextColorHexProperty =
            BindableProperty.Create(nameof(OptionTextColorHex), typeof(string), typeof(MyRadioButtonsContainer), "", BindingMode.TwoWay, propertyChanged: OptionTextColorHexChanged);

        /// <summary>
        /// Assigning the CLR property here writes the field and rebuilds without calling SetValue
        /// again, so the change does not loop back into this handler.
        /// </summary>
        private static void OptionsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MyRadioButtonsContainer) bindable;
            if (newValue != null)
            {
                control.Options = newValue.ToString();
            }
        }

        private static void OptionTextColorHexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MyRadioButtonsContainer) bindable;
            if (newValue != null)
            {
                control.OptionTextColorHex = newValue.ToString();
            }
        }

        public StackOrientation? Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                CreateGrid();
            }
        }

        public string Options
        {
            get { return _options; }
            set
            {
                _options = value;
                CreateGrid();
            }
        }

        public string OptionTextColorHex
        {
            get { return _optionTextColorHex; }
            set
            {
                _optionTextColorHex = value;
                CreateGrid();
            }
        }

        public string ImageCheckedSource
        {
            get { return _imageCheckedSource; }
            set
            {
                _imageCheckedSource = value;
                CreateGrid();
            }
        }

        public string ImageUncheckedSource
        {
            get { return _imageUncheckedSource; }
            set
            {
                _imageUncheckedSource = value;
                CreateGrid();
            }
        }

        public MyRadioButtonsContainer()
        {
            InitializeComponent();
        }

        private void CreateGrid()
        {
            // Only a null Options blocks the build. An empty string passes and gives one option
            // with an empty label, because splitting it yields a single empty element.
            if (_options != null && _orientation != null && !string.IsNullOrEmpty(OptionTextColorHex) && !string.IsNullOrEmpty(ImageCheckedSource) && !string.IsNullOrEmpty(ImageUncheckedSource))
            {
                // Only commas separate options and spaces are kept, so "Yes, No" gives the labels
                // "Yes" and " No".
                _optionStrings = Options.Split(',');

                if (_orientation == StackOrientation.Horizontal)
                {
                    CreateHorizontalContainer();
                }
                else
                {
                    CreateVerticalContainer();
                }

                _lastOptionSelected = 0;
            }
        }

        private void CreateHorizontalContainer()
        {
            // All rows, columns and children are cleared first, so a rebuild replaces the old
            // options instead of adding to them.
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            Children.Clear();

            RowDefinitions.Add(new RowDefinition()
            {
                Height = 40
            });

            // One auto-width column per option in a single 40-point row. With three options, the
            // item grids land in columns 0, 1 and 2 of row 0.
            for (var i = 0; i < _optionStrings.Length; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Auto
                });

                // Each item is its own grid, with the image in column 0 and the label in column 1,
                // both auto-sized. A 10-point left margin separates it from the previous item.
                var itemStackLayout = new Grid()
                {
                    Margin = new Thickness(10, 0, 0, 0)
                };
                itemStackLayout.RowDefinitions.Add(new RowDefinition()
                {
                    Height = 40
                });
                itemStackLayout.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Auto
                });
                itemStackLayout.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Auto
                });

                string imageSource = ImageUncheckedSource;
                if (i == 0)
                {
                    imageSource = ImageCheckedSource;
                }
                // ClassId holds the option's index as text, and SelectOption and OnImageClick use
                // it to tell which option an image belongs to.
                var image = new Image()
                {
                    Source = imageSource,
                    ClassId = i.ToString(),
                    IsVisible = true,
                    HeightRequest = 15,
                    WidthRequest = 15
                };
                // Only the 15-point image reacts to taps; the label gets no gesture recognizer.
                image.GestureRecognizers.Add(new TapGestureRecognizer(OnImageClick));
                itemStackLayout.Children.Add(image, 0, 0);
                itemStackLayout.Children.Add(new Label()
                {
                    Text = _optionStrings[i],
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex(OptionTextColorHex),
                }, 1, 0);
                Children.Add(itemStackLayout, i, 0);
            }
        }

        private void CreateVerticalContainer()
        {
            // The vertical twin of CreateHorizontalContainer: one auto-width column, and each
            // option in its own 40-point row, in list order.
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            Children.Clear();

            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto
            });

            for (var i = 0; i < _optionStrings.Length; i++)
            {
                RowDefinitions.Add(new RowDefinition()
                {
                    Height = 40
                });

                var itemStackLayout = new Grid()
                {
                    Margin = new Thickness(10, 0, 0, 0)
                };
                itemStackLayout.RowDefinitions.Add(new RowDefinition()
                {
                    Height = 40
                });
                itemStackLayout.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Auto
                });
                itemStackLayout.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Auto
                });

                var image = new Image()
                {
                    Source = i == 0 ? ImageCheckedSource : ImageUncheckedSource,
                    ClassId = i.ToString(),
                    IsVisible = true,
                    HeightRequest = 15,
                    WidthRequest = 15
                };
                image.GestureRecognizers.Add(new TapGestureRecognizer(OnImageClick));
                itemStackLayout.Children.Add(image, 0, 0);
                itemStackLayout.Children.Add(new Label()
                {
                    Text = _optionStrings[i],
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex(OptionTextColorHex),
                }, 1, 0);
                // Single column, row i: the item for option 2 goes in column 0, row 2.
                Children.Add(itemStackLayout, 0, i);
            }
        }

        /// <summary>
        /// Can be called from code as well as from taps. A value equal to the current selection
        /// does nothing and raises no event.
        /// </summary>
        public void SelectOption(short optionSelected)
        {
            if (optionSelected != _lastOptionSelected)
            {
                // Walks every item grid, checks the image whose ClassId equals the new index and
                // unchecks the rest. For example, with option 0 checked, SelectOption(2) unchecks
                // 0 and 1, checks 2, then raises OnOptionChanged(2). An index that matches no
                // image leaves all of them unchecked but still raises the event.
                foreach (var layout in Children)
                {
                    if (layout is Grid)
                    {
                        foreach (var layoutChild in ((Grid)layout).Children)
                        {
                            if (layoutChild is Image)
                            {
                                var img = (Image)layoutChild;
                                if (Convert.ToInt32(img.ClassId) != optionSelected)
                                {
                                    img.Source = ImageUncheckedSource;
                                }
                                else
                                {
                                    img.Source = ImageCheckedSource;
                                }
                            }
                        }
                    }

                    // The new index is recorded inside the loop over children, so it is stored
                    // only when the container has at least one child.
                    _lastOptionSelected = optionSelected;
                }
                OnOptionChanged?.Invoke(optionSelected);
            }
        }

        /// <summary>
        /// arg1 is the tapped view, which here is always one of the option images, so the cast
        /// holds. Its ClassId text becomes the short index passed to SelectOption.
        /// </summary>
        private void OnImageClick(Xamarin.Forms.View arg1, object arg2)
        {
            var optionSelected = Convert.ToInt16(((Image)arg1).ClassId);
            SelectOption(optionSelected);
        }
    }
}
