/*
 * Keys a provider logo by file name and stores its provider code and file path with SQLite; the
 * Android Bitmap is marked Ignore and lives only in memory.
 */
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using SQLite;
using Android.Graphics;

namespace Selvavan.Antenno.Mobile.Shared.Domain.Models
{
    public class ProviderLogo : BaseModel, IProviderLogo
    {
        public string ProviderCode { get; set; }

        [PrimaryKey, Indexed]
        public string LogoFilename { get; set; }
        public string PathToFile { get; set; }

        [Ignore]
        public Bitmap ImageBitMap { get; set; }

        public ProviderLogo()
        {
        }
    }
}
