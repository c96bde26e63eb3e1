/*
 * Declares an empty internal DSClass in each of six System namespaces and an empty public
 * Component1, so each namespace exists in this assembly and the using directive for it resolves.
 */
namespace System.Windows.Forms
{
    class DSClass
    {
        public DSClass()
        { 
        }
    }
}
namespace System.Data
{
    class DSClass
    {
        public DSClass()
        {
        }
    }
}
namespace System.Drawing
{
    class DSClass
    {
        public DSClass()
        {
        }
    }
}
namespace System.Drawing.Imaging
{
    class DSClass
    {
        public DSClass()
        {
        }
    }
}
namespace System.Drawing.Drawing2D
{
    class DSClass
    {
        public DSClass()
        {
        }
    }
}
namespace System.Drawing.Design
{
    class DSClass
    {
        public DSClass()
        {
        }
    }
}
namespace System.ComponentModel
{
using System.Windows.Forms;

/// <summary>
/// Public, unlike the DSClass types, so other assemblies can see it.
/// </summary>
public class Component1
{
    public Component1()
    {
    }
}
}
