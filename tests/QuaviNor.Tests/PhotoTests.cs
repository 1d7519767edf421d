using System;
using System.IO;
using System.Linq;
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// Photos of a property, through the device's camera and gallery against the replacement
    /// server.
    /// </summary>
    public class PhotoTests : AppTestBase
    {
        private DeviceSession NorthField()
        {
            var device = SignedIn();
            device.Do("menu Synchronize");
            device.Do("row sheetListView 0");
            return device;
        }

        [Fact]
        public void APhotoTakenIsShownByDayAndUploaded()
        {
            using (var device = NorthField())
            {
                Assert.Contains("waiting for another app: android.media.action.IMAGE_CAPTURE", device.Do("row rvThumbnails@1 1"));
                var screen = device.Do("photo");
                Assert.Contains($"TextView#dateText \"{DateTime.Now:MM/dd/yyyy}\"", screen);
                var pictures = Directory.GetFiles(Path.Combine(DataFolder, "sdcard"), "*-i-001-p-height-or-2024-05.jpg", SearchOption.AllDirectories);
                Assert.Equal(2, pictures.Length);
                Assert.Contains(pictures, p => Path.GetDirectoryName(p).EndsWith("thumbs"));

                device.Do("back");
                device.Do("menu Synchronize");
                device.Do("menu sync");
                Assert.Equal(2, Server.Get("v2/photos").Split("\"PhotoId\"").Length - 1);
            }
        }

        [Fact]
        public void ACancelledCameraRecordsNothing()
        {
            using (var device = NorthField())
            {
                device.Do("row rvThumbnails@1 1");
                var screen = device.Do("back");
                Assert.DoesNotContain("waiting for another app", screen);
                Assert.DoesNotContain($"\"{DateTime.Now:MM/dd/yyyy}\"", screen);
            }
        }
    }
}
