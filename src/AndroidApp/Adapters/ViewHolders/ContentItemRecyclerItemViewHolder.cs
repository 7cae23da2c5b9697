/*
 * Holds the views of a content item card and connects its controls to callbacks that each receive
 * ContentItemId. The adapter sets ContentItemId during binding. Every handler reads it at click
 * time, so handlers attached once stay correct after the holder is recycled. Each callback is
 * optional, and a null one leaves its controls without a handler. The thank label is widened to
 * the unthank label's width so the action row keeps the same spacing whichever label shows.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;

using Android.Text;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using FFImageLoading.Views;
using System;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class ContentItemRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
   {
      /// <summary>
      /// Handlers read this at click time, not when they are attached, so every bind must set it.
      /// </summary>
      public long ContentItemId { get; set; }
      public TextView TitleTextView { get; private set; }

      public LinearLayout PlacesLinearLayout { get; private set; }
      public TextView SummaryTextView { get; private set; }
      public TextView ShortDescriptionTextView { get; private set; }
      public TextView TimeStampTextView { get; private set; }
      public ImageViewAsync ProviderLogoImageView { get; private set; }
      public ImageButton DeleteButton { get; private set; }
      public ImageButton OptOutTopicButton { get; private set; }
      public ImageButton ThankButton { get; private set; }
      public ImageButton UnThankButton { get; private set; }
      public TextView ThankTextView { get; private set; }
      public TextView UnthankTextView { get; private set; }
      public ImageButton ShareButton { get; private set; }
      public TextView ShareTextView { get; private set; }
      public LinearLayout ActionLinearLayout { get; private set; }

      public ContentItemRecyclerItemViewHolder(View itemView, Action<long> itemClickListener, Action<long> itemDeleteListener, Action<long> itemOptOutTopicListener, Action<long, bool> thankItemListener, Action<long> sharePostAction) : base(itemView)
      {
         TitleTextView = itemView.FindViewById<TextView>(Resource.Id.title_text_view);
         PlacesLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.content_places_linear_layout);
         SummaryTextView = itemView.FindViewById<TextView>(Resource.Id.summary_text_view);
         TimeStampTextView = itemView.FindViewById<TextView>(Resource.Id.time_stamp_text_view);
         ProviderLogoImageView = itemView.FindViewById<ImageViewAsync>(Resource.Id.provider_logo_image_view);
         DeleteButton = itemView.FindViewById<ImageButton>(Resource.Id.delete_button);
         OptOutTopicButton = itemView.FindViewById<ImageButton>(Resource.Id.opt_out_button);
         ThankButton = itemView.FindViewById<ImageButton>(Resource.Id.thank_button);
         UnThankButton = itemView.FindViewById<ImageButton>(Resource.Id.unthank_button);
         ThankTextView = itemView.FindViewById<TextView>(Resource.Id.thank_text_view);
         UnthankTextView = itemView.FindViewById<TextView>(Resource.Id.unthank_text_view);
         ShareButton = itemView.FindViewById<ImageButton>(Resource.Id.share_button);
         ShareTextView = itemView.FindViewById<TextView>(Resource.Id.share_text_view);
         // Measure(0, 0) passes an unspecified measure spec of size zero, so MeasuredWidth becomes
         // the label's natural width for its current text.
         try
         {
            // Here we are setting the widths to the same as the unthank width so eac action appears even with text for thank and without
            this.UnthankTextView.Measure(0, 0);
            var unthankWidth = this.UnthankTextView.MeasuredWidth;
            this.ThankTextView.SetWidth(unthankWidth);
         }
         catch(System.Exception err)
         {
            System.Console.WriteLine($"ContentItemRecyclerItemViewHolder.ContentItemRecyclerItemViewHolder - error resizing ThankView: {err.Message}");
         }
   
         // Must be found before the click wiring below, which attaches a handler to it.
         ActionLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.actions_linear_layout);

         if (itemClickListener != null)
         {
            itemView.Click += (sender, args) => { itemClickListener(this.ContentItemId); };
            // Attaching any handler makes the action row clickable. A tap in the gaps between its
            // buttons is then consumed there and does not open the item through the card's click.
            ActionLinearLayout.Click += (sender, args) => { /* This is a place holder incase its touched */ };
         }

         if (itemDeleteListener != null)
         {
            DeleteButton.Click += (sender, args) => { itemDeleteListener(this.ContentItemId); };
         }

         if (itemOptOutTopicListener != null)
         {
            OptOutTopicButton.Click += (sender, args) => { itemOptOutTopicListener(this.ContentItemId); };
         }

         if (thankItemListener != null)
         {
            // The icon and its label raise the same callback: true means thank and false means
            // unthank.
            ThankButton.Click += (sender, args) => { thankItemListener(this.ContentItemId, true); };
            UnThankButton.Click += (sender, args) => { thankItemListener(this.ContentItemId, false); };
            ThankTextView.Click += (sender, args) => { thankItemListener(this.ContentItemId, true); };
            UnthankTextView.Click += (sender, args) => { thankItemListener(this.ContentItemId, false); };
         }
         if (sharePostAction != null)
         {
            // The share icon and its label both raise the same callback.
            ShareButton.Click += (sender, args) => { sharePostAction(this.ContentItemId); };
            ShareTextView.Click += (sender, args) => { sharePostAction(this.ContentItemId); };
         }
      }
   }
}
