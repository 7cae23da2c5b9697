/*
 * Groups a report photo's URL, data stream, location and Android bitmap in public fields, with no
 * logic.
 */
using System.IO;
using Android.Graphics;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;

namespace Selvavan.Antenno.Mobile.Shared.ViewModels
{
    public class ReportPhotoViewModel
    {
        public string ImageURL;
        public Stream FileStream;
        public ILocation Location;
        public Bitmap ImageBitMap;
    }
}
