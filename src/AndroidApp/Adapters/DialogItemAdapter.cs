/*
 * Fills a dialog list with rows that each pair a text, an icon resource and an optional click
 * handler. AddListItem appends to three lists in step, so a row's position indexes all of them,
 * and adding items through the base Add would break that alignment. GetView reuses recycled rows
 * and rebinds the text, icon and click handler for the position shown.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text.Style;
using Android.Text;
using Android.Views;
using Android.Widget;

using Xamarin.Essentials;

using Color = Android.Graphics.Color;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    public class DialogItemAdapter : ArrayAdapter<string>
    {
        private List<int> ListItemIconIds = new List<int>();
        private List<EventHandler> ClickEventHandlers = new List<EventHandler>();

        public DialogItemAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        /// <summary>
        /// The icon and handler are appended before Add, which may notify the list, so both lists
        /// already hold this position when a row is drawn.
        /// </summary>
        public void AddListItem(string @object, int iconResourceId, EventHandler clickEventHandler = null)
        {
            ListItemIconIds.Add(iconResourceId);
            ClickEventHandlers.Add(clickEventHandler);
            Add(@object);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                var layoutInflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
                convertView = layoutInflater.Inflate(Resource.Layout.dailog_list_item, parent, false);
            }

            var linearLayout = (LinearLayout)convertView.FindViewById(Resource.Id.RowLayout);
            var titleView = (TextView)convertView.FindViewById(Resource.Id.textview_title);

            titleView.Text = GetItem(position);

            var iconView = convertView.FindViewById<ImageView>(Resource.Id.imageview_icon);
            iconView.SetImageResource(ListItemIconIds[position]);

            // Views are recycled, so every row's handler is taken off first and the row runs the
            // handler of the position it now shows.
            foreach (var clickEventHandler in ClickEventHandlers)
            {
                linearLayout.Click -= clickEventHandler;
            }
            // Attaches a handler only when no listener remains after the removals above.
            if (linearLayout.HasOnClickListeners == false)
            {
                linearLayout.Click += ClickEventHandlers[position];
            }

            return convertView;
        }
    }
}
