/*
 * Shows one image inside a grid, loading it from the file path in ImagePath, and lets code or XAML
 * set the width of the first column and the height of the first row.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SoftwareUpdater.UI.Views.Common
{
    public partial class MyImage : Grid
    {
        public static readonly BindableProperty ImagePathProperty =
            BindableProperty.Create(nameof(ImagePath), typeof(string), typeof(MyImage), "", BindingMode.TwoWay, propertyChanged: ImagePathPropertyChanged);

        /// <summary>
        /// Runs after ImagePath changes. A null new value leaves the current source in place; any
        /// other value is turned into a string and loaded as a file image into the GridImage
        /// element.
        /// </summary>
        private static void ImagePathPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MyImage) bindable;
            if (newValue != null)
            {
                control.GridImage.Source =ImageSource.FromFile(newValue.ToString());
            }
        }

        public string ImagePath
        {
            get
            {
                return (string)GetValue(ImagePathProperty);
            }

            set
            {
                SetValue(ImagePathProperty, value);
            }
        }

        public int ImageWidth
        {
            set
            {
                ColumnDefinitions[0].Width = value;
            }
        }

        public int ImageHeight
        {
            set
            {
                RowDefinitions[0].Height = value;
            }
        }

        public MyImage()
        {
            InitializeComponent();
        }
    }
}
