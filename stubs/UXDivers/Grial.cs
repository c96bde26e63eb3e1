// Stand-in for the UXDivers Grial UI kit (UXDivers.Artina.Shared), a commercial package that NuGet does not serve
// here. Only what src/ uses: the e-mail validator behaviour of DTFrLogin.xaml, the FontAwesome font name of DSIconFA4,
// and the bases of DTCircleImage (a round image) and DTDashboardGrid (a grid of items, ColumnCount x RowCount).
using System.Collections;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public static class FontAwesome
    {
        /// <summary>The font family of the icon glyphs (the name DTCustomFontLabelRenderer maps to fontawesome-webfont.ttf).</summary>
        public const string FontName = "FontAwesome";
    }

    /// <summary>Tells, as the entry's text changes, whether it is an e-mail address.</summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), false);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
            IsValid = Email.IsMatch(bindable.Text ?? "");
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = Email.IsMatch(e.NewTextValue ?? "");
        }
    }

    /// <summary>An image shown in a circle (the clipping is the platform's; here it is a plain Image).</summary>
    public class CircleImage : Image
    {
    }

    /// <summary>Lays the items of ItemsSource out row by row, ColumnCount to a row, each through ItemTemplate (or as its text).</summary>
    public class GridOptionsView : Grid
    {
        IEnumerable itemsSource;
        int columnCount = 1;
        int rowCount;

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; Build(); }
        }

        public int ColumnCount
        {
            get { return columnCount; }
            set { columnCount = value < 1 ? 1 : value; Build(); }
        }

        public int RowCount
        {
            get { return rowCount; }
            set { rowCount = value; Build(); }
        }

        void Build()
        {
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            for (int c = 0; c < columnCount; c++)
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int r = 0; r < rowCount; r++)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            if (itemsSource == null)
                return;
            int i = 0;
            foreach (var item in itemsSource)
            {
                View view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                Children.Add(view, i % columnCount, i / columnCount);
                i++;
            }
        }
    }
}
