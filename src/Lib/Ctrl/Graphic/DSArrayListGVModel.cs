/*
 * Derives a list of DSGVModel items from DSArrayList, forwarding its three constructors unchanged.
 */
using System.Collections;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic;

public class DSArrayListGVModel : DSArrayList<DSGVModel>
{
    public DSArrayListGVModel(ICollection c) : base(c)
    {
    }

    public DSArrayListGVModel(int i) : base(i)
    {
    }

    public DSArrayListGVModel()
    {
    }
}
