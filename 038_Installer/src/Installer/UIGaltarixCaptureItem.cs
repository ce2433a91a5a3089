/*
 * Holds a name with two related strings, KC and RKC; ToString returns the name, so the item
 * displays as that name.
 */
namespace Installer
{
    public class UIGaltarixCaptureItem
    {
        public string Name;
        public string KC;
        public string RKC;

        public UIGaltarixCaptureItem(string n, string kc, string rkc)
        {
            Name = n;
            KC = kc;
            RKC = rkc;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
