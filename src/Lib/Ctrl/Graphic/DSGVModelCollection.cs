/*
 * Holds DSGVModel items without duplicate references, and disposes all of them on Clear. Add
 * reports results as codes: -2 for a non-model, -1 for a model already present, otherwise the new
 * index. The indexer returns null past the end instead of throwing.
 */
using System.Collections;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
	/// <summary>
	/// Коллекция GModel объектов
	/// </summary>
	public class DSGVModelCollection : DSArrayListGVModel
	{
		public DSGVModelCollection(ICollection c) : base(c)
		{
		}

		public DSGVModelCollection(int i) : base(i)
		{
		}

		public DSGVModelCollection()
		{
		}

		public new DSGVModel this[int index]
		{
			get
			{
				// Only indices at or past Count are handled here; a negative index still goes to
				// the base.
				if (Count <= index)
					return null;
				return base[index];
			}
			set
			{
				base[index] = value;
			} 
		}

		public bool Empty
		{
			get
			{
				if (Count <= 0)
					return true;
				return false;
			}
		}

		public virtual int AddNew()
		{
			DSGVModel gm = new DSGVModel();
			return Add(gm);
		}

        public override int Add(object gModel)
		{
			if (!(gModel is DSGVModel))
				return -2;
			// Duplicates are found by reference, so two equal but distinct models are both added.
			foreach (DSGVModel gm in this)
				if (null != gm && gModel == gm)
					return -1;
            
			base.Add(gModel);
			return Count - 1;
		}

		public override void Clear()
		{
			// Each slot is nulled after disposal so the base Clear drops no live reference.
			for (int i = 0; i < Count; i++)
			{
				if (this[i] != null)
				{
					this[i].Dispose();
				}
				this[i] = null;
			}
            
			base.Clear();
		}

		/// <summary>
		/// Returns the first figure model in list order, or null when there is none.
		/// </summary>
		public virtual DSGVModelFigure GetModelFigure()
		{
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != null && this[i] is DSGVModelFigure)
                    return (DSGVModelFigure)this[i];
            }
			return null;
		}
	}
}
