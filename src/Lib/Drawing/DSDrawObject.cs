namespace GALRALIX.Lib.Drawing
{
	/// <summary>
	/// DSDrawObject handles features of Draw Objects that build drawing documents.
	/// There can be many GUI implementations of such drawing objects.
	/// </summary>
	public class DSDrawObject
	{
		public DSDrawObject () { }

		/// <summary>
		/// Base implementation paints nothing; each GUI implementation overrides this to render the
		/// object with the given graphics.
		/// </summary>
		public virtual void OnPaint (DSGraphicsBase g) { }

		/// <summary>
		/// Paint the object in way to fit given rectangle.
		/// </summary>
		/// <param name="rec">Rectangle.</param>
		public virtual void Paint (DSRectangle rec, DSGraphicsBase g) { }
	}
}
