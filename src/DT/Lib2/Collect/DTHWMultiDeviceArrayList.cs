/*
 * List of collect devices whose indexer returns entries cast to DTHWMultiDeviceBase.
 */
using System;
using System.Linq;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWMultiDeviceArrayList : DTHWCollectDeviceArrayList
    {
        public new DTHWMultiDeviceBase this[int k]
        {
            get
            {
                // An index at or past Count gives null; a negative index goes to the base indexer,
                // and a non-multi entry makes the cast throw.
                if (k >= this.Count)
                {
                    return null;
                }
                return (DTHWMultiDeviceBase)base[k];
            }
            set
            {
                base[k] = value;
            }
        }

        public DTHWMultiDeviceArrayList() : base()
        {
            
        }
    }
}
