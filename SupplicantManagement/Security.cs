/*
 * Security types that a wireless profile lists in its Security list.
 */
namespace Normero.SupplicantManagement
{
    public static class Security
    {
        public enum Type
        {
            Open,
            WEP,
            WPAPSKAESPersonal
        }
    }
}
