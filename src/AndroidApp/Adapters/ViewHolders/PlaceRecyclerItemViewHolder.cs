/*
 * Holds a place row's name, address and delete button and reports taps with PlaceId. The adapter
 * must set PlaceId on bind, because both handlers read it when tapped.
 */
using Android.Views;
using Android.Widget;
using System;
using AndroidX.RecyclerView.Widget;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters.ViewHolders
{
   public class PlaceRecyclerItemViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
   {
      /// <summary>
      /// Read by both handlers at click time, so a recycled holder reports the place it was last
      /// bound to.
      /// </summary>
      public long PlaceId { get; set; }
      public TextView NameTextView { get; private set; }
      public TextView AddressTextView { get; private set; }
      public ImageButton DeleteButton { get; private set; }

      public PlaceRecyclerItemViewHolder(View itemView, Action<long> itemClickListener, Action<long> itemDeleteListener) : base(itemView)
      {
         NameTextView = itemView.FindViewById<TextView>(Resource.Id.place_name_text_view);
         AddressTextView = itemView.FindViewById<TextView>(Resource.Id.place_address_text_view);
         DeleteButton = itemView.FindViewById<ImageButton>(Resource.Id.delete_button);

         // A null listener leaves that control without a handler.
         if (itemClickListener != null)
         {
            itemView.Click += (sender, args) => { itemClickListener(this.PlaceId); };
         }

         if (itemDeleteListener != null)
         {
            DeleteButton.Click += (sender, args) => { itemDeleteListener(this.PlaceId); };
         }
      }
   }
}
