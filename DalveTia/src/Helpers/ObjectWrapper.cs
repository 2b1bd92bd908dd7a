/*
 * Wraps any managed value in a Java object so it can go where Android APIs expect a
 * Java.Lang.Object.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace DalveTia.Helpers
{
    class ObjectWrapper<T> : Java.Lang.Object
    {
        public T Value { get; private set; }

        public ObjectWrapper(T value)
        {
            this.Value = value;
        }
    }
}
