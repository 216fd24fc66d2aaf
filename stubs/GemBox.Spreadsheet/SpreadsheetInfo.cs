// Stand-in for the GemBox.Spreadsheet library, which no registry here serves: only the licence call the back end makes.
// Like the real library, the first key set is kept and later ones are ignored; no key is checked.
namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        private static string licenseKey;

        public static void SetLicense(string productKey)
        {
            if (licenseKey == null)
                licenseKey = productKey;
        }
    }
}
