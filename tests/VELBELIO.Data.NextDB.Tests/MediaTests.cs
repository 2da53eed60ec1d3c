/*
 * Exercises media storage on a tree database that each test creates in its own temporary folder:
 * adding files, linking them to people and facts, thumbnails, crops, hashes, consolidation and
 * removal. The constructor creates the folder and the tree, asks the storage provider where the
 * tree's media directory is, and Dispose deletes the whole folder. MakeImage writes small coloured
 * PNG or JPEG files so that sizes and hashes can be checked. Most tests call Reopen before
 * asserting, so values are read back from the file rather than from objects in memory. The last
 * group checks the path, listing and hash rules that the jobs depend on.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>The media jobs, each through the library's start on a temporary tree file and small images the tests make.</summary>
    public class MediaTests : TestTree
    {
        /// <summary>
        /// The test's own folder, holding the tree file, its media directory and any exported
        /// files.
        /// </summary>
        private readonly string _dir;
        /// <summary>
        /// Paths inside this directory are stored relative to it with a "~\" prefix; any other path
        /// is stored as it is.
        /// </summary>
        private readonly string _mediaDir;

        public MediaTests() : base(FileInANewFolder())
        {
            _dir = Path.GetDirectoryName(TreeFile);
            _mediaDir = StorageProvider.GetMediaDirectory(TreeFile);
        }

        public override void Dispose()
        {
            // The tree is disposed first, then the folder is deleted with everything in it,
            // including any copies made by a test.
            base.Dispose();
            Directory.Delete(_dir, true);
        }

        private static string FileInANewFolder()
        {
            // A new GUID for each instance, so parallel or repeated runs never share media or tree
            // files.
            string dir = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "tree.db");
        }

        /// <summary>A width x height image of one colour at the path (folders made), PNG or JPEG by its extension.</summary>
        private static string MakeImage(string path, int width, int height, Color color)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                // Any extension other than ".png" gives a JPEG, so ".jpg" files are real JPEGs.
                bitmap.Save(path, path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
            return path;
        }

        private IDbMediaFile AddMedia(IDbDataObject owner, string path, int order = -1)
        {
            // An order of -1 is the default when a test does not care about position among the
            // owner's media.
            return Db.DbMediaFileManager.CreateMediaFile(owner, new MediaData { Filename = path }, order);
        }

        [Fact]
        public void AddAnImageToAPersonAndToAFact()
        {
            IDbPerson person = AddPerson("John", "Smith");
            IDbFact birth = person.CreateFact(0, FactTypeData.Birth);
            string png = MakeImage(Path.Combine(_mediaDir, "photos", "a.png"), 40, 30, Color.Red);
            string jpeg = MakeImage(Path.Combine(_dir, "b.jpg"), 20, 20, Color.Blue);
            // The orders 2 and 1 are the reverse of the creation order, so the later check shows
            // the list sorted by order and not by ID.
            IDbMediaFile first = AddMedia(person, png, 2);
            IDbMediaFile second = AddMedia(person, jpeg, 1);
            Assert.True(birth.AddMediaFile(first));
            // Reopening proves that the links, the orders and the relative file names were written
            // to disk.
            Reopen();

            person = Db.DbPersonManager.Get(person.ID);
            Assert.Equal(new[] { second.ID, first.ID }, person.MediaFiles.Select(m => m.ID));
            IDbMediaFile stored = Db.DbMediaFileManager.Get(first.ID);
            // The caption defaults to the file name without its extension; the media-directory
            // file reads back as a full path.
            Assert.Equal((png, true, "a"), (stored.FileName, stored.IsInMediaDirectory, stored.Caption));
            // A lookup uses the stored form, a "~\" relative path with backslashes, while the file
            // outside the directory keeps its absolute path.
            Assert.Equal(new[] { first.ID }, Db.DbMediaFileManager.GetMediaByFileName("~\\photos\\a.png"));
            Assert.Equal(first.ID, Db.DbMediaFileManager.GetMediaFileIdByFileName(png, false));
            Assert.Equal(jpeg, Db.DbMediaFileManager.Get(second.ID).FileName);
            Assert.Equal(2, person.GetMediaLink(first.ID).FileOrder);
            Assert.Equal(new[] { first.ID }, Db.DbFactManager.Get(birth.ID).MediaFiles.Select(m => m.ID));
            // Only the person's own two links count as direct; the fact's link to the first file
            // is not included.
            Assert.Equal(2, ((IDbMediaCounter)person).MediaDirectlyLinkedCount);
        }

        [Fact]
        public void PreferredPictureAndItsCrop()
        {
            IDbPerson person = AddPerson("Ann", "Lee");
            IDbMediaFile media = AddMedia(person, MakeImage(Path.Combine(_mediaDir, "ann.png"), 200, 100, Color.Green));
            person.PreferredMediaFile = media;
            // The crop is in fractions of the image: the right half of a 200x100 picture, which
            // gives the 100x100 thumbnail checked below.
            person.PreferredMediaFileCrop = new CropRect { X = 0.5, Y = 0, Width = 0.5, Height = 1 };
            Assert.True(person.Save());
            string other = Path.Combine(_dir, "other.db");
            // Opening and closing another tree file from inside the test sets up the export below,
            // which uses a second factory.
            Open(other).Close();
            Reopen();

            person = Db.DbPersonManager.Get(person.ID);
            Assert.Equal(media.ID, person.PreferredMediaFile.ID);
            var crop = (CropRect)person.PreferredMediaFileCrop;
            using (var thumbnail = (Bitmap)ImageUtils.CreateThumbnail(person.PreferredMediaFile.FileName, crop))
            {
                Assert.Equal((0.5, 100, 100), (crop.X, thumbnail.Width, thumbnail.Height));
            }

            // The home person's picture setting follows a new thumbnail of that picture, cut to the crop,
            // also after the factory has exported another tree file.
            Db.DbSettingsManager.HomePerson = person.ID;
            // A 4x4 placeholder, so the 100x100 size checked later can only come from saving the
            // cropped thumbnail.
            Db.DbSettingsManager.HomePersonPicture = new Bitmap(4, 4);
            Assert.True(DbProviderFactory.GetFactoryForFile(other).CreateDataExportProvider(other).ExportXml(Path.Combine(_dir, "other.xml")));
            IDbMediaFile picture = person.PreferredMediaFile;
            picture.Thumbnail = (Bitmap)ImageUtils.CreateThumbnail(picture.FileName);
            picture.Save();
            Assert.Equal(new Size(100, 100), Db.DbSettingsManager.HomePersonPicture.Size);

            // Removing the preferred media also clears both the preferred ID and the crop, to 0
            // and null.
            person.Remove(person.PreferredMediaFile);
            Reopen();
            person = Db.DbPersonManager.Get(person.ID);
            Assert.Equal((0, null), (person.PreferredMediaFileId, person.PreferredMediaFileCrop));
        }

        [Fact]
        public void HomePersonWhosePictureIsMissingIsSaved()
        {
            IDbPerson person = AddPerson("Ann", "Lee");
            Db.DbSettingsManager.HomePerson = person.ID;
            Db.DbSettingsManager.HomePersonPicture = new Bitmap(4, 4);
            // An ID with no media file behind it: the save must still succeed while a home-person
            // picture is set, and the ID is kept as given.
            person.PreferredMediaFileId = 999;
            Assert.True(person.Save());
            Assert.Equal(999, Reopen().DbPersonManager.Get(person.ID).PreferredMediaFileId);
        }

        [Fact]
        public void ThumbnailIsMadeStoredAndReadBack()
        {
            string path = MakeImage(Path.Combine(_mediaDir, "wide.jpg"), 300, 150, Color.Yellow);
            // A write time past 2037 is read back clamped to 31 Dec 2037.
            File.SetLastWriteTimeUtc(path, new DateTime(2050, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            IDbMediaFile media = AddMedia(null, path);
            media.Thumbnail = (Image)ImageUtils.CreateThumbnail(media.FileName);
            Assert.True(media.Save());
            Reopen();

            media = Db.DbMediaFileManager.Get(media.ID);
            // A 300x150 image gives a 150x75 thumbnail, so the aspect ratio is kept.
            Assert.Equal(new Size(150, 75), media.Thumbnail.Size);
            Assert.Equal(new DateTime(2037, 12, 31), media.FileModifiedTime);
        }

        [Fact]
        public void MediaLinksByOwnerAndTheirCounts()
        {
            IDbPerson john = AddPerson("John", "Smith");
            IDbPerson mary = AddPerson("Mary", "Jones");
            IDbFact birth = john.CreateFact(0, FactTypeData.Birth);
            IDbMediaFile shared = AddMedia(john, MakeImage(Path.Combine(_mediaDir, "s.png"), 8, 8, Color.Red), 1);
            AddMedia(john, MakeImage(Path.Combine(_mediaDir, "t.png"), 8, 8, Color.Red), 2);
            // The shared file ends up linked to John, Mary and John's birth fact, which is 3
            // links.
            mary.AddMediaFile(shared, 1);
            birth.AddMediaFile(shared);
            AddMedia(birth, MakeImage(Path.Combine(_mediaDir, "u.png"), 8, 8, Color.Red));

            IDbMediaLinkManager links = Db.DbMediaLinkManager;
            Assert.Equal(3, links.GetMediaLinks(shared.ID).Count);
            // John's own links are shared and t.png, which is 2. Adding his birth fact's links,
            // shared and u.png, gives 4, or 3 when the shared file is counted once.
            Assert.Equal(2, links.GetCountForSpecificObject(john).Result);
            Assert.Equal(4, links.GetCountOfAllMediaLinksForObject(john).Result);
            Assert.Equal(3, links.GetCountOfAllMediaLinksForObject(john, distinct: true).Result);
            Assert.Equal(3, Db.DbMediaFileManager.GetCountOfAllMediaLinkedToObject(john, CancellationToken.None));
            using (var list = links.GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder.FileName, CancellationToken.None, john).Result)
            {
                // Sorting by file name puts s.png before t.png, which had orders 1 and 2.
                Assert.Equal(new[] { 1, 2 }, Enumerable.Range(0, list.Count).Select(i => list[i].FileOrder));
            }
            using (var owners = links.GetLinksForMediaSortedByOwnerStringRepresentation(shared.ID, null).Result)
            {
                var rows = Enumerable.Range(0, owners.Count).Select(i => owners.GetDataByIndex(i).Value).ToList();
                // The person link and the birth-fact link both show as "John Smith", so Mary is at
                // index 2.
                Assert.Equal(new[] { "John Smith", "John Smith", "Mary Jones" }, rows.Select(r => r.Title));
                Assert.Equal(rows.FindIndex(r => r.FactId == birth.ID), owners.FindFirstFactIndex(birth.ID));
                Assert.Equal(2, owners.FindFirstPersonIndex(mary.ID));
            }
            // Removing a link reports it; a second try finds none.
            Assert.True(links.RemoveMediaFile(mary, shared));
            Assert.False(links.RemoveMediaFile(mary, shared));
        }

        [Fact]
        public void HashPathAndOriginalOfAnEditedMediaFile()
        {
            string path = MakeImage(Path.Combine(_mediaDir, "h.png"), 10, 10, Color.Red);
            IDbMediaFile media = AddMedia(null, path);
            IMediaPathService paths = Db.DbMediaFileManager.GetPathService(media.ID);
            IMediaHashService hashes = Db.DbMediaFileManager.GetHashService(media.ID);
            // The hash is computed before any edit and kept as the original, so it can be compared
            // after the file changes.
            string before = hashes.CalculateFileHash();
            hashes.UpdateFileHash();
            Db.DbMediaFileOriginalManager.Insert(media.ID, before);

            Assert.Equal((path, path), (paths.GetReadPath(), paths.GetWritePath()));
            // Stored hashes are 64 characters long.
            Assert.Equal(64, media.FileHash.Length);
            Assert.Equal((true, before), (hashes.IsEqual(path), media.FileHash));
            // The same size but a different colour changes the bytes, so IsEqual no longer matches
            // the stored hash.
            MakeImage(path, 10, 10, Color.Black);
            Assert.False(hashes.IsEqual(path));
            hashes.UpdateFileHash();
            Reopen();

            Assert.NotEqual(before, Db.DbMediaFileManager.Get(media.ID).FileHash);
            // After UpdateFileHash the media row holds the new hash, while the original row keeps
            // the hash from before the edit.
            Assert.Equal(before, ((NextDbMediaFileOriginal)Db.DbMediaFileOriginalManager.GetByMediaFileId(media.ID)).FileHash);
        }

        [Fact]
        public void GenerateAllMediaThumbnailsThreaded()
        {
            IDbMediaFile image = AddMedia(null, MakeImage(Path.Combine(_mediaDir, "g.png"), 30, 60, Color.Red));
            IDbMediaFile missing = AddMedia(null, Path.Combine(_mediaDir, "gone.png"));
            Db.GenerateAllMediaThumbnailsThreaded();
            var stored = ((DbMediaFileManager)Db.DbMediaFileManager).MediaFileProvider;
            // Generation runs on another thread, so the test polls the Thumbnail column for up to
            // 100 times 100 ms before it reopens.
            for (int i = 0; i < 100 && stored.GetObject(image.ID, new[] { "Thumbnail" })["Thumbnail"] == null; i++)
            {
                Thread.Sleep(100);
            }
            Reopen();

            Assert.Equal(new Size(30, 60), Db.DbMediaFileManager.Get(image.ID).Thumbnail.Size);
            // A media row whose file is missing gets no thumbnail, and the job still finishes for
            // the others.
            Assert.Null(Db.DbMediaFileManager.Get(missing.ID).Thumbnail);
        }

        [Fact]
        public void MediaConsolidatorGathersFilesIntoTheMediaDirectory()
        {
            // A file named c.png already sits in the media directory, so the file brought in from
            // outside must take another name.
            MakeImage(Path.Combine(_mediaDir, "c.png"), 8, 8, Color.Red);
            IDbMediaFile outside = AddMedia(null, MakeImage(Path.Combine(_dir, "elsewhere", "c.png"), 8, 8, Color.Blue));
            IDbMediaFile inside = AddMedia(null, Path.Combine(_mediaDir, "c.png"));

            // Only the outside file is moved; the one already inside is not counted.
            Assert.Equal(1, Db.CreateMediaConsolidator().Consolidate());
            Reopen();

            outside = Db.DbMediaFileManager.Get(outside.ID);
            // The name clash is solved by adding " (1)" before the extension, and the row now
            // points inside the media directory.
            Assert.Equal((true, Path.Combine(_mediaDir, "c (1).png")), (outside.IsInMediaDirectory, outside.FileName));
            Assert.True(File.Exists(outside.FileName));
            Assert.Equal(new[] { inside.ID }, Db.DbMediaFileManager.GetMediaByFileName("~\\c.png"));
        }

        [Fact]
        public void RemoveAMediaFileWithItsLinksAndLocalCopy()
        {
            string trash = Path.Combine(_dir, "data");
            string previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The trash location follows XDG_DATA_HOME, so deleted copies go to Trash/files under
            // the test folder; the finally block restores the old value.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", trash);
            try
            {
                IDbPerson person = AddPerson("John", "Smith");
                string path = MakeImage(Path.Combine(_mediaDir, "r.png"), 8, 8, Color.Red);
                IDbMediaFile media = AddMedia(person, path);
                person.PreferredMediaFile = media;
                person.Save();
                Db.DbMediaFileOriginalManager.Insert(media.ID, "hash");

                // The copy in the media directory is deleted into the trash, and then the row is
                // removed.
                Assert.True(media.DeleteLocalCopy());
                Assert.True(Db.DbMediaFileManager.RemoveObject(media));
                Reopen();

                Assert.False(File.Exists(path));
                Assert.True(File.Exists(Path.Combine(trash, "Trash", "files", "r.png")));
                Assert.Null(Db.DbMediaFileManager.Get(media.ID));
                Assert.Empty(Db.DbMediaLinkManager.GetMediaLinks(media.ID));
                Assert.Null(Db.DbMediaFileOriginalManager.GetByMediaFileId(media.ID));
                person = Db.DbPersonManager.Get(person.ID);
                // Removing the media row also removes its links and its original-hash row, and
                // clears the person's preferred picture to 0.
                Assert.Equal((0, 0), (((IDbMediaCounter)person).MediaLinkedCount, person.PreferredMediaFileId));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }
        }

        // The rules the jobs rest on.

        [Theory]
        [InlineData("/a/b.jpg", "~\\a\\b.jpg")]
        [InlineData("\\a\\b.jpg", "~\\a\\b.jpg")]
        [InlineData(" Old/x.jpg", null)]
        public void FilesInTheMediaDirectoryAreStoredRelativeToIt(string tail, string stored)
        {
            // Concatenation, not Path.Combine, so the separator in the tail decides whether the
            // path is inside the media directory.
            string path = _mediaDir + tail;
            IDbMediaFile created = AddMedia(null, path);
            IDbMediaFile set = Db.DbMediaFileManager.CreateMediaFile();
            set.FileName = path;
            set.Save();

            // Both ways of setting the name must store the same form: "/a/b.jpg" and "\a\b.jpg"
            // both become "~\a\b.jpg". " Old/x.jpg" only extends the directory's own name, so it
            // is stored as the full path.
            Assert.Equal(new[] { created.ID, set.ID }, Db.DbMediaFileManager.GetMediaByFileName(stored ?? path));
            // Reading the name back rebuilds a full path with the platform separator.
            Assert.Equal(stored == null ? path : Path.Combine(_mediaDir, "a", "b.jpg"), set.FileName);
        }

        [Fact]
        public void PeopleWithMediaAndTheSortedMediaListsChooseTheirFiles()
        {
            IDbPerson person = AddPerson("John", "Smith");
            AddPerson("Mary", "Jones");
            IDbMediaFile photo = AddMedia(person, MakeImage(Path.Combine(_mediaDir, "p.png"), 8, 8, Color.Red));
            // A text file with no owner, which is expected to appear among stories and unlinked
            // media but not among photos.
            IDbMediaFile story = AddMedia(null, Path.Combine(_mediaDir, "story.txt"));
            // A folder entry, which explains the count of 3 in the last assert: two files and the
            // folder.
            Db.DbMediaFileManager.CreateMediaFolder("Folder");
            IDbMediaFileManager files = Db.DbMediaFileManager;

            Assert.Equal(new[] { person.ID }, Db.DbPersonManager.AllPeopleWithMedia.Select(p => p.ID));
            Assert.Equal(new[] { photo.ID }, files.MediaLinkedToAnyPerson.Select(m => m.ID));
            Assert.Equal(new[] { photo.ID }, Ids(files.GetSortedPhotosMedia(MediaFileSortOrder.Caption).Result));
            Assert.Equal(new[] { story.ID }, Ids(files.GetSortedStoriesMedia(MediaFileSortOrder.Caption).Result));
            Assert.Equal(new[] { photo.ID }, Ids(files.GetSortedAllMediaForObject(MediaFileSortOrder.FileName, person).Result));
            Assert.Equal(new[] { story.ID }, Ids(files.GetSortedUnlinkedPersonMedia(MediaFileSortOrder.FileName).Result));
            // The uncategorized list's order is not checked; the IDs are sorted only to compare
            // the set.
            Assert.Equal(new[] { photo.ID, story.ID }, Ids(files.GetSortedUncategorizedMedia(MediaFileSortOrder.Caption).Result).OrderBy(i => i));
            Assert.Equal(3, files.GetSortedForSpecificObjectBySortOrder(MediaFileSortOrder.Caption).Result.Count);
        }

        [Fact]
        public void DeleteLocalCopyLeavesFilesOutsideTheMediaDirectory()
        {
            string path = MakeImage(Path.Combine(_dir, "keep.png"), 8, 8, Color.Red);
            // Files outside the media directory are not deleted, and the call returns false.
            Assert.False(AddMedia(null, path).DeleteLocalCopy());
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void HashUpdatesWaitWhileCalculationIsOffOrTheFileIsMissing()
        {
            string path = Path.Combine(_mediaDir, "later.png");
            IDbMediaFile media = AddMedia(null, path);
            IMediaHashService hashes = Db.DbMediaFileManager.GetHashService(media.ID);
            // The file does not exist yet, so the update leaves the hash as "" and calculation is
            // reported as off.
            hashes.UpdateFileHash();
            Assert.Equal((false, null, ""), (hashes.IsEnabled, hashes.CalculateFileHash(), media.FileHash));

            MakeImage(path, 8, 8, Color.Red);
            hashes.DisableCalculation();
            // While calculation is disabled, nothing is hashed even though the file now exists.
            Assert.Null(hashes.CalculateFileHash());
            hashes.EnableCalculation();
            // Turning calculation back on hashes the file without another call to UpdateFileHash.
            Assert.Equal(64, media.FileHash.Length);
        }

        private static int[] Ids(Sort.IDbUpdatableMediaSortedList list)
        {
            // The sorted list is disposable, so it is released once its IDs have been copied out.
            using (list)
            {
                return Enumerable.Range(0, list.Count).Select(i => list[i].ID).ToArray();
            }
        }
    }
}
