/*
 * Feeds a RecyclerView that shows photos grouped by day, with each day under a date title row. In
 * edit mode the list starts with a gallery placeholder at 0 and a camera button at 1. It ends with
 * a placeholder that pads short content out to the view's height. Read-only mode has only titles
 * and photos. Setting PhotosGroupedPerDay reruns InitializeAdapter, which rebuilds the title
 * positions, photo count and content height that ItemCount, GetItemViewType and the position
 * lookups read. Clicks come back out as events, and DownloadingPhotoId marks one photo to show a
 * progress bar.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Support.V7.Widget;
using Android.Views;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using View = Android.Views.View;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    class ThumbnailAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type ids returned by GetItemViewType and matched in OnCreateViewHolder and
        /// OnBindViewHolder.
        /// </summary>
        private const int ViewTypeThumbnail = 1;
        private const int ViewTypeTitle = 2;
        private const int ViewTypeCamera = 3;
        private const int ViewTypePlaceHolder = 4;

        private const int FixedButtonCount = 2; // Count of camera and placeholder for gallery
        /// <summary>
        /// Fixed adapter positions of the two top items in edit mode.
        /// </summary>
        private const int PositionAddImageFromGallery = 0;
        private const int PositionAddImageFromCamera = 1;

        public delegate void OnThumbnailClick(Photo photo);
        public event OnThumbnailClick ThumbnailClick;

        public delegate void OnThumbnailLongPress(Photo photo);
        public event OnThumbnailLongPress ThumbnailLongPress;

        public event Action CameraButtonClick;
        public event Action GalleryButtonClick;

        /// <summary>
        /// One inner list per day, in display order; each day is expected to hold at least one
        /// photo, because its title is read from the first one.
        /// </summary>
        List<List<Photo>> _photosGroupedPerDay = new List<List<Photo>>();
        /// <summary>
        /// Adapter positions of the day titles, one per day in the same order, so index i here is
        /// day i in PhotosGroupedPerDay.
        /// </summary>
        List<int> _titlePositions;
        /// <summary>
        /// Title text cached by adapter position; it is replaced whenever the positions are
        /// rebuilt.
        /// </summary>
        Dictionary<int, string> _titles;
        private readonly AndroidPictureUtility _pictureUtility;

        private int _totalPhotosCount;
        /// <summary>
        /// Row heights in pixels, converted from dp once per adapter; they feed the content-height
        /// estimate and the placeholder height.
        /// </summary>
        private readonly int CameraButtonHeight = (int)DpConverter.DpToPixels(60);
        private readonly int GalleryPlaceholderHeight = (int)DpConverter.DpToPixels(60);
        private readonly int PhotoThumbnailViewHeight = (int)DpConverter.DpToPixels(100);
        private readonly int TitleViewHeight = (int)DpConverter.DpToPixels(70);


        private string _downloadingPhotoId;

        public string DownloadingPhotoId
        {
            get
            {
                return _downloadingPhotoId;
            }

            set
            {
                _downloadingPhotoId = value;
                // Only a non-null id triggers a refresh. Setting null refreshes nothing, so the
                // earlier photo keeps its progress bar until its row is bound again.
                if (_downloadingPhotoId != null)
                {
                    RefreshDownloadingView();
                }
            }
        }

        private int _contentHeight;
        private bool _isReadOnly;

        public List<List<Photo>> PhotosGroupedPerDay
        {
            get
            {
                return _photosGroupedPerDay;
            }

            set
            {
                _photosGroupedPerDay = value;
                // Positions and counts are rebuilt before the notify call, because ItemCount and
                // GetItemViewType read them.
                InitializeAdapter();
                NotifyDataSetChanged();
            }
        }

        public ThumbnailAdapter(AndroidPictureUtility pictureUtility, bool isReadOnly)
        {
            _photosGroupedPerDay = new List<List<Photo>>();
            _pictureUtility = pictureUtility;
            _isReadOnly = isReadOnly;
            // Runs once on the empty list, so ItemCount is valid before any data arrives.
            InitializeAdapter();
        }

        /// <summary>
        /// Set only while the adapter is attached; CalculatePlaceHolderHeight reads its height.
        /// </summary>
        private RecyclerView _recyclerView;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ViewTypeTitle:
                    return new PhotoTitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PhotoThumbnailTitleView, parent, false));
                case ViewTypeThumbnail:
                    var thumbnailView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PhotoThumbnailView, parent, false);
                    var viewHolder = new ThumbnailViewHolder(thumbnailView);
                    // The holder travels in the view's Tag, so the shared click handlers can find
                    // the bound photo.
                    thumbnailView.Tag = viewHolder;
                    // Handlers are attached once per created view, not per bind, so reused views
                    // never gain duplicate subscriptions.
                    thumbnailView.Click += ThumbnailViewOnClick;
                    thumbnailView.LongClick += ThumbnailViewOnLongClick;
                    return viewHolder;
                case ViewTypeCamera:
                    var button = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PhotoViewAddImageListItem, parent, false);
                    var viewHolderCamera = new AddPhotoViewHolder(button);
                    button.Tag = viewHolderCamera;
                    button.Click += AddPhotoViewClick;

                    return viewHolderCamera;
                case ViewTypePlaceHolder:
                    var placeholder = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PhotoViewAddFromGalleryPlaceholder, parent, false);
                    var placeholderViewHolder = new AddPhotoViewHolder(placeholder);
                    placeholder.Click += AddGalleryClick;
                    placeholder.Tag = placeholderViewHolder;

                    return placeholderViewHolder;
                default:
                    return null;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewType = GetItemViewType(position);
            switch (viewType)
            {
                case ViewTypeThumbnail:
                    var photo = GetPhotoForAdapterPosition(position);
                    var viewHolder = holder as ThumbnailViewHolder;
                    // The old bitmap is recycled and the progress state is set before BindPhoto.
                    // While the photo is downloading, a load result for it cannot bring up the
                    // placeholder layout.
                    viewHolder.RecycleImageView();
                    viewHolder.SetShowDownloadProgress(DownloadingPhotoId == photo.PhotoId);
                    viewHolder.BindPhoto(photo, _pictureUtility);
                    break;

                case ViewTypeTitle:
                    var titleHolder = holder as PhotoTitleViewHolder;
                    titleHolder.SetTitle(GetTitleForPosition(position));
                    break;

                case ViewTypeCamera:
                    break;

                case ViewTypePlaceHolder:
                    var placeHolder = holder as AddPhotoViewHolder;
                    // Only the top placeholder takes gallery clicks; the trailing one is padding.
                    placeHolder.EnableClick = position == 0;
                    placeHolder.SetHeight(CalculatePlaceHolderHeight(position));
                    break;
            }
        }

        /// <summary>
        /// Position 0 gets a fixed height. The trailing placeholder fills the rest of the visible
        /// area, or collapses to 0 when content is taller than the view.
        /// Example: view height 1000, content 700 gives 300.
        /// </summary>
        private int CalculatePlaceHolderHeight(int position)
        {
            if (position == 0)
            {
                return GalleryPlaceholderHeight;
            }

            // Example: with view 1000 and content 1030 the check passes (1060 is not below 1030),
            // then Max(0, -30) gives 0; with content 1100 the method returns 0 at once.
            var listViewHeight = _recyclerView.Height;
            var contentHeightWithPlaceholder = listViewHeight + GalleryPlaceholderHeight;
            if (contentHeightWithPlaceholder < _contentHeight)
            {
                return 0;
            }

            return Math.Max(0, listViewHeight - _contentHeight);
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            _recyclerView = recyclerView;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            _recyclerView = null;
        }

        private void InitializeAdapter()
        {
            _titles = new Dictionary<int, string>();
            _titlePositions = new List<int>();
            // Empty input leaves no titles and no photos. The edit list is then just gallery
            // placeholder, camera button and trailing placeholder (3 items), and the read-only
            // list is empty.
            _totalPhotosCount = 0;

            if (PhotosGroupedPerDay.Count == 0)
            {
                _contentHeight = CameraButtonHeight;
                return;
            }
            
            CalculateTitlePositions();
        }

        private void RefreshDownloadingView()
        {
            int positionPhotoDownloading = GetPositonForPhoto(DownloadingPhotoId);
            NotifyItemChanged(positionPhotoDownloading);
        }

        private void CalculateTitlePositions()
        {
            var titlePositions = new List<int>();
            titlePositions.Add(_isReadOnly ? 0 : FixedButtonCount); // Pos 0 (read only) or Pos 2 (add) for title
            var previousPosition = _isReadOnly ? 0 : FixedButtonCount; // position readonly 0, position admin 2
            int totalCount = 0;

            // Example in edit mode with days of 3 and 2 photos: titles start at [2], and day 0
            // adds 3 + 1 + 2 = 6, giving [2, 6]. Photos sit at 3 to 5 and 7 to 8, the trailing
            // placeholder at 9, and ItemCount is 2 + 5 + 3 = 10.
            for (int  i = 0;  i < PhotosGroupedPerDay.Count;  i++)
            {
                // for each day
                var photos = PhotosGroupedPerDay[i];

                totalCount += photos.Count;

                // The last day adds no following title, so there is exactly one title per day.
                if (i != PhotosGroupedPerDay.Count -1)
                {
                    previousPosition = photos.Count + 1 + previousPosition;
                    titlePositions.Add(previousPosition);
                }
            }

            _titlePositions = titlePositions;
            _totalPhotosCount = totalCount;
            // Counts the camera button plus every thumbnail and title row, but not the gallery
            // placeholder; CalculatePlaceHolderHeight compares this with the view height.
            _contentHeight = CameraButtonHeight + _totalPhotosCount * PhotoThumbnailViewHeight + _titlePositions.Count * TitleViewHeight;
        }

        private Photo GetPhotoForAdapterPosition(int position)
        {
            // The photo's day is the one under the last title before the position. Example with
            // titles [2, 6]: position 8 gives title 6, day 1, and index 8 - 6 - 1 = 1.
            var titlePositionForPhoto = _titlePositions.Last((p) => {
                return p < position;
            });
            var indexPerDay = _titlePositions.IndexOf(titlePositionForPhoto);
            var indexInDay = position - titlePositionForPhoto -1;
            return PhotosGroupedPerDay[indexPerDay][indexInDay];
        }

        private int GetPositonForPhoto(string photoId)
        {
            // Inverse of GetPhotoForAdapterPosition: title position plus index in the day plus
            // one. An id that is in no day gives -1 here, which the title list indexer rejects
            // with an exception.
            var indexDay = PhotosGroupedPerDay.FindIndex(d => {
                return d.Any(p => p.PhotoId == photoId);
            });

            var titlePositionForPhoto = _titlePositions[indexDay];
            var indexInDay = PhotosGroupedPerDay[indexDay].FindIndex(p => p.PhotoId == photoId);

            return titlePositionForPhoto + indexInDay + 1;
        }

        private string GetTitleForPosition(int titlePosition)
        {
            string title;
            if (_titles.TryGetValue(titlePosition, out title))
            {
                return title;
            }

            var indexPerDay = _titlePositions.IndexOf(titlePosition);
            var photos = PhotosGroupedPerDay[indexPerDay];

            // Short date of the day's first photo, formatted for the current culture.
            title = photos[0].DateTimeCreated.ToShortDateString();
            _titles.Add(titlePosition, title);

            return title;
        }

        private void ThumbnailViewOnClick(object sender, EventArgs eventArgs)
        {
            // Clicks with no subscriber are dropped; the photo reported is the one BindPhoto last
            // set on the holder.
            if (ThumbnailClick != null)
            {
                var viewHolder = (ThumbnailViewHolder)(sender as View).Tag;
                ThumbnailClick(viewHolder.Photo);
            }
        }

        private void ThumbnailViewOnLongClick(object sender, View.LongClickEventArgs longClickEventArgs)
        {
            if (ThumbnailLongPress != null)
            {
                var viewHolder = (ThumbnailViewHolder)(sender as View).Tag;
                ThumbnailLongPress(viewHolder.Photo);
            }
        }

        private void AddPhotoViewClick(object sender, EventArgs e)
        {
            if (_isReadOnly)
            {
                return;
            }

            if (CameraButtonClick != null)
            {
                CameraButtonClick();
            }
        }

        private void AddGalleryClick(object sender, EventArgs e)
        {
            if (_isReadOnly)
            {
                return;
            }

            var viewHolder = (AddPhotoViewHolder)(sender as View).Tag;
            // Only the top gallery placeholder has EnableClick set, so taps on the trailing
            // padding do nothing.
            if (GalleryButtonClick != null && viewHolder.EnableClick)
            {
                GalleryButtonClick();
            }
        }

        public override int ItemCount
        {
            get
            {
                // Edit mode adds the two fixed top items plus the trailing placeholder.
                var buttonCounter = _isReadOnly ? 0 : FixedButtonCount + 1;
                return _titlePositions.Count + _totalPhotosCount + buttonCounter;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Titles are checked first. In read-only mode the first title sits at 0, and in edit
            // mode titles start at 2, so they never collide with the fixed positions.
            if (_titlePositions.Contains(position))
            {
                return ViewTypeTitle;
            }

            if (!_isReadOnly)
            {
                // The trailing placeholder is checked before the fixed positions; with no photos
                // it sits at 2.
                if (position == ItemCount - 1)
                {
                    return ViewTypePlaceHolder;
                }

                if (position == PositionAddImageFromGallery)
                {
                    return ViewTypePlaceHolder;
                }

                if (position == PositionAddImageFromCamera)
                {
                    return ViewTypeCamera;
                }
            }

            return ViewTypeThumbnail;
        }
    }
}
