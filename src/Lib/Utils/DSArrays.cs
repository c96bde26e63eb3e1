/*
 * Two list types built on DSArrayList<T>. DSArrayListChange raises events around each add, insert,
 * remove and clear. DSQueue holds at most MaxSize items and drops the oldest to make room for a
 * new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GALRALIX.Lib.Utils
{
	public class DSArrayListChange<T> : DSArrayList<T>
	{
		EventHandler onChanged,onClear,onAdd,onRemove;

		public DSArrayListChange()
		{
		}
		public DSArrayListChange(int c) : base(c)
		{

		}

		public DSArrayListChange(ICollection c) : base(c)
		{

		}


		/// <summary>
		/// A null slot reads as DSConvert.GetEmpty&lt;T&gt;() instead of null; writes pass straight
		/// through.
		/// </summary>
		public override T this[int index] 
		{
			get {
				if (base [index] == null) {
					return DSConvert.GetEmpty<T>();
				}
				return base [index];
			}
			set { 
				base [index] = value;
			}
		}


		public event EventHandler ChangedEvent
		{
			add{ onChanged += value;}
			remove{ onChanged -= value;}
		}

		protected virtual void OnChangedEvent(EventArgs e)
		{
			if (onChanged != null) {
				onChanged (this, e);
			}
		}

		public event EventHandler ClearEvent
		{
			add{ onClear += value;}
			remove{ onClear -= value;}
		}

		protected virtual void OnClearEvent(EventArgs e)
		{
			if (onClear != null) {
				onClear (this, e);
			}
		}

		public event EventHandler AddEvent
		{
			add{ onAdd += value;}
			remove{ onAdd -= value;}
		}

		/// <summary>
		/// The added item, not the list, is passed as sender here, while ChangedEvent and
		/// ClearEvent pass the list itself.
		/// </summary>
		protected virtual void OnAddEvent(object item,EventArgs e)
		{
			if (onAdd != null) {
				onAdd (item, e);
			}
		}

		public event EventHandler RemoveEvent
		{
			add{ onRemove += value;}
			remove{ onRemove -= value;}
		}

		protected virtual void OnRemoveEvent(object item,EventArgs e)
		{
			if (onRemove != null) {
				onRemove (item, e);
			}
		}

		/// <summary>
		/// AddEvent fires before the base add and ChangedEvent after it, so AddEvent handlers still
		/// see the list without the item. Insert, Remove and Clear follow the same before/after
		/// order.
		/// </summary>
		public override int Add (object item)
		{
			OnAddEvent (item,EventArgs.Empty);
			var r= base.Add (item);
			OnChangedEvent (EventArgs.Empty);
			return r;
		}

		public override void Remove(object item)
		{
			OnRemoveEvent (item,EventArgs.Empty);
			base.Remove (item);
			OnChangedEvent (EventArgs.Empty);
		}

		public override void Insert(int index,object item)
		{
			OnAddEvent (item,EventArgs.Empty);
			base.Insert (index, item);
			OnChangedEvent (EventArgs.Empty);
		}

		public override void Clear()
		{
			OnClearEvent (EventArgs.Empty);
			base.Clear ();
			OnChangedEvent (EventArgs.Empty);
		}
	}

	public class DSQueue<T> : DSArrayList<T>
	{
		/// <summary>
		/// Capacity set by the constructor; once Count reaches it, Add overwrites in place instead
		/// of growing the list.
		/// </summary>
		public int MaxSize=1;

		public DSQueue(int c) 
		{
			MaxSize = c;
		}

		public int Add(T item) 
		{
			return Add ((object)item);
		}

		public override int Add (object item)
		{
			// When full, every item shifts left by one, dropping index 0, and the new item takes
			// the last slot. Example: MaxSize 3 holding [a,b,c], Add(d) gives [b,c,d] and returns
			// 2.
			if (Count >= MaxSize) {
				for (int a = 0; a < Count - 1; a++) {
					this [a] = this [a + 1];
				}
				this[Count-1] = (T)item;
				return Count - 1;
			}
			return base.Add (item);
		}

		public override void Clear()
		{
			base.Clear ();
		}

		/// <summary>
		/// Counts back from the newest item: 0 gives the last one added, 1 the one before it. An
		/// index at or past Count gives default(T).
		/// </summary>
		public T GetLast(int reverse_index)
		{
			if (reverse_index >= Count) {
				return default(T);
			}
			return this [Count - 1 - reverse_index];
		}
	}
}
