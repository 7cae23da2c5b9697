/*
 * Holds the list state shared by the app's RecyclerView adapters: the full item list, a filtered
 * view of it that every count and position refers to, the current filter text, and the click and
 * delete callbacks. Subclasses supply Filter, which must set FilteredSummaryViewItems.
 * Construction and UpdateDataSet both reapply the current filter, so the visible list is rebuilt
 * whenever the data changes.
 */
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;

using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

namespace Selvavan.Antenno.Mobile.AndroidApp.Adapters
{
    public abstract class BaseRecyclerAdapter<T> : RecyclerView.Adapter where T : IBaseSummaryViewModel
    {
        private readonly AppCompatActivity _activity;

        protected IList<T> SummaryViewItems { get; set; }
        protected IList<T> FilteredSummaryViewItems { get; set; }

        protected string CurrentFilter { get; set; }

        /// <summary>
        /// Id-keyed callbacks. The string-keyed Local pair below is filled only by the other
        /// constructor, so whichever pair a constructor does not take stays null.
        /// </summary>
        protected Action<long> ItemClickAction { get; private set; }
        protected Action<long> ItemDeleteAction { get; private set; }
        protected Action<string> LocalItemClickAction { get; private set; }
        protected Action<string> LocalItemDeleteAction { get; private set; }

        public BaseRecyclerAdapter(AppCompatActivity activity, IList<T> summaryViewItems, Action<long> itemClickAction) : this(activity, summaryViewItems, itemClickAction, null)
        {
        }

        public BaseRecyclerAdapter(AppCompatActivity activity, IList<T> summaryViewItems, Action<long> itemClickAction, Action<long> itemDeleteAction)
        {
            _activity = activity;
            SummaryViewItems = summaryViewItems;

            CurrentFilter = string.Empty;
            // Filter is abstract and is called here before any subclass constructor body runs, so
            // an override may rely only on members the base has already set.
            Filter(CurrentFilter);

            ItemClickAction = itemClickAction;
            ItemDeleteAction = itemDeleteAction;
        }

        public BaseRecyclerAdapter(AppCompatActivity activity, IList<T> summaryViewItems, Action<string> localItemClickAction, Action<string> localItemDeleteAction)
        {
            _activity = activity;
            SummaryViewItems = summaryViewItems;

            CurrentFilter = string.Empty;
            Filter(CurrentFilter);

            LocalItemClickAction = localItemClickAction;
            LocalItemDeleteAction = localItemDeleteAction;
        }

        public abstract void Filter(string filter);

        public void UpdateDataSet(IList<T> summaryViewItems)
        {
            SummaryViewItems = summaryViewItems;
            // Reapplies the filter text already in effect, so new data appears already filtered.
            Filter(CurrentFilter);
        }

        public override int ItemCount
        {
            get
            {
                if (FilteredSummaryViewItems == null)
                {
                    return 0;
                }

                return FilteredSummaryViewItems.Count;
            }
        }

        /// <summary>
        /// Indexes the filtered list, so positions match the rows on screen rather than the full
        /// list.
        /// </summary>
        public T this[int position]
        {
            get
            {
                return FilteredSummaryViewItems[position];
            }
        }
    }
}
