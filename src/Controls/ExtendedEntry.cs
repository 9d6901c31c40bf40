/*
 * An Entry subtype that adds no members of its own.
 */
using Xamarin.Forms;

namespace JalmeRio.Controls
{
    public class ExtendedEntry : Entry
    {
    }
}
