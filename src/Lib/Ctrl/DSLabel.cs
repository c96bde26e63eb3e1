/*
 * Provides two text controls. DSLabel is a plain Xamarin Forms Label with an empty Dispose.
 * DSLabel1 is a DSControl that shows a Label as its Content and forwards text, alignment, font and
 * color properties to it. Setters for Text, Font and ForeColor update both the Label and the base
 * control's copy.
 */
using GALRALIX.Lib.Ctrl;

using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
	public class DSLabel : Xamarin.Forms.Label
	{
        
		public virtual void Dispose()
		{
			
		}
	}

	public class DSLabel1 : DSControl
    {
		protected Xamarin.Forms.Label textBlock = new Xamarin.Forms.Label();

        /// <summary>
        /// Unlike the parameterless constructor, this does not place the label as Content; that
        /// happens when OnContentBuild runs.
        /// </summary>
        public DSLabel1(IDSContext context) : base(context)
        {
            
        }
        public DSLabel1() : base()
		{
			if (this.Content != textBlock)
			{
				this.Content = textBlock;
			}
		}

        public DSLabel1(DSCtrlManager cm) : base(cm)
        {
            
        }

        
        public override async System.Threading.Tasks.ValueTask OnContentBuild()
        {
			// Assigns Content only when it differs, so repeated builds do not reset it.
			if(this.Content != textBlock)
            {
				this.Content = textBlock;
			}

		}

        public override string Text
        {
            get
            {
				return this.TextBlock.Text;
            }
            set
            {
				this.TextBlock.Text = value;
				base.Text = value;
            }
        }

        public virtual Xamarin.Forms.Label TextBlock
        {
            get
            {
                return textBlock;
            }
            set
            {
                // Assigning the label already held is a no-op; a different label also replaces
                // Content.
                if (this.textBlock == value)
                {
                    return;
				}

                textBlock = value;

				this.Content = textBlock;
			}
        }

		public Xamarin.Forms.TextAlignment VerticalTextAlignment
		{
			get
			{
				return this.TextBlock.VerticalTextAlignment;
			}
			set
			{
				this.TextBlock.VerticalTextAlignment = value;
			}
		}

		public Xamarin.Forms.TextAlignment HorizontalTextAlignment
		{
			get
			{
				return this.TextBlock.HorizontalTextAlignment;
			}
			set
			{
				this.TextBlock.HorizontalTextAlignment = value;
			}
		}

		public override GALRALIX.Lib.Drawing.DSFont Font
        {
            get
            {
                // Builds a new DSFont on each read from the label's current family and size.
                return new GALRALIX.Lib.Drawing.DSFont(this.FontFamily, this.FontSize);
            }
            set
            {
                // A null font leaves the label's family and size unchanged but is still passed to
                // the base property.
                if (value != null)
                {


				    this.FontFamily = value.FontFamily;
				    this.FontSize = value.FontSize;
				}
				base.Font = value;
            }
        }

		public string FontFamily
		{
			get
			{
				return this.TextBlock.FontFamily;
			}
			set
			{
				this.TextBlock.FontFamily = value;
			}
		}

		public double FontSize
		{
			get
			{
				return this.TextBlock.FontSize;
			}
			set
			{
				this.TextBlock.FontSize = value;
			}
		}

		[Xamarin.Forms.TypeConverter(typeof(GALRALIX.Lib.Drawing.DSColorConverter))]
		public override GALRALIX.Lib.Drawing.DSColor ForeColor
        {
            get
            {
                return TextBlock.TextColor;
            }
            set
            {
                TextBlock.TextColor = value;
                base.ForeColor = value;
            }
        }
        
    }
}
