/*
 * Renders nutrition history as one flat list that mixes section header rows and timed entry rows.
 * For each item, IsHeader decides which layout to inflate and which concrete type the item is cast
 * to: a header must be a NutritionSectionItem, and an entry must be a NutritionHistoryItem. In
 * both kinds of row the measure subtype selects the value text colour and the food-group icon.
 * SetData replaces the list and the showIcon flag together and redraws, and the flag affects only
 * entry rows. A null list counts as empty.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DalveTia.Models;
using System;
using System.Collections.Generic;

namespace DalveTia.Adapters
{
    public class NutritionHistoryAdapter : BaseAdapter
    {
        private Context context;
        private IList<INutritionHistoryItem> items;

        private LayoutInflater viewInflater;

        /// <summary>
        /// Decides whether entry rows show their food-group icon. It is false until SetData sets
        /// it. Header rows ignore this flag.
        /// </summary>
        private bool showIcon;

        public NutritionHistoryAdapter(Context context, IList<INutritionHistoryItem> items)
            : base()
        {
            this.context = context;
            this.items = items;
            // The inflater is fetched once and reused for every row.
            this.viewInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }

        public void SetData(IList<INutritionHistoryItem> items, bool showIcon)
        {
            this.items = items;
            this.showIcon = showIcon;
            NotifyDataSetChanged();
        }

        #region implemented abstract members of BaseAdapter
        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the position rather than the item. GetItemAtPosition gives the
            // INutritionHistoryItem.
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public INutritionHistoryItem GetItemAtPosition(int position)
        {
            return items[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // For a null item, no view is inflated and convertView is returned unchanged.
            INutritionHistoryItem item = items[position];
            if (item != null)
            {

                if (item.IsHeader())
                {

                    NutritionSectionItem sectionItem = (NutritionSectionItem)item;
                    // A fresh view is inflated on each call rather than reusing convertView, so
                    // header and entry rows never receive each other's layout.
                    view = viewInflater.Inflate(Resource.Layout.NutritionHistorySectionLayout, null);
                    // Listeners are cleared and long-click is turned off, so header rows do not
                    // respond to long-presses.
                    view.SetOnClickListener(null);
                    view.SetOnLongClickListener(null);
                    view.LongClickable = false;

                    ImageView iconImageView = view.FindViewById<ImageView>(Resource.Id.imageViewIcon);
                    TextView valueTextView = view.FindViewById<TextView>(Resource.Id.valueTextView);
                    valueTextView.Text = sectionItem.ValueString;
                    // The five known subtypes each set their own colour and big icon and make the
                    // icon visible. Any other subtype leaves the text colour and icon as the
                    // layout defines them.
                    if (sectionItem.SubType == DBEnums.MeasureSubtype.Grains)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.GrainColor));
                        iconImageView.Visibility = ViewStates.Visible;
                        iconImageView.SetImageResource(Resource.Drawable.grains_big);
                    }
                    else if(sectionItem.SubType == DBEnums.MeasureSubtype.Fruits)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.FruitColor));
                        iconImageView.Visibility = ViewStates.Visible;
                        iconImageView.SetImageResource(Resource.Drawable.fruit_big);
                    }
                    else if (sectionItem.SubType == DBEnums.MeasureSubtype.Dairy)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.DairyColor));
                        iconImageView.Visibility = ViewStates.Visible;
                        iconImageView.SetImageResource(Resource.Drawable.dairy_big);
                    }
                    else if(sectionItem.SubType == DBEnums.MeasureSubtype.Vegetables)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.VegeColor));
                        iconImageView.Visibility = ViewStates.Visible;
                        iconImageView.SetImageResource(Resource.Drawable.vege_big);
                    }
                    else if(sectionItem.SubType == DBEnums.MeasureSubtype.Proteins)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.ProteinColor));
                        iconImageView.Visibility = ViewStates.Visible;
                        iconImageView.SetImageResource(Resource.Drawable.proteins_big);
                    }
                }
                else
                {
                    NutritionHistoryItem detailItem = (NutritionHistoryItem)item;
                    view = viewInflater.Inflate(Resource.Layout.NutritionHistoryDetailLayout, null);
                    TextView timeTextView = view.FindViewById<TextView>(Resource.Id.timeTextView);
                    TextView valueTextView = view.FindViewById<TextView>(Resource.Id.valueTextView);
                    ImageView iconImageView = view.FindViewById<ImageView>(Resource.Id.imageViewIcon);

                    // The time uses a 24-hour format, for example 14:05 for five past two in the
                    // afternoon.
                    if (timeTextView != null)
                        timeTextView.Text = detailItem.InputTime.ToString("HH:mm");

                    if (valueTextView != null)
                        valueTextView.Text = detailItem.ValueString;

                    if (showIcon)
                    {
                        iconImageView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        iconImageView.Visibility = ViewStates.Gone;
                    }

                    // Unlike the header branch, the final else covers Proteins and also any
                    // subtype not listed, so every entry row gets a colour and icon.
                    if (detailItem.SubType == DBEnums.MeasureSubtype.Grains)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.GrainColor));
                        iconImageView.SetImageResource(Resource.Drawable.grains_big);
                    }
                    else if(detailItem.SubType == DBEnums.MeasureSubtype.Fruits)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.FruitColor));
                        iconImageView.SetImageResource(Resource.Drawable.fruit_big);
                    }
                    else if (detailItem.SubType == DBEnums.MeasureSubtype.Dairy)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.DairyColor));
                        iconImageView.SetImageResource(Resource.Drawable.dairy_big);
                    }
                    else if(detailItem.SubType == DBEnums.MeasureSubtype.Vegetables)
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.VegeColor));
                        iconImageView.SetImageResource(Resource.Drawable.vege_big);
                    }
                    else
                    {
                        valueTextView.SetTextColor(context.Resources.GetColor(Resource.Color.ProteinColor));
                        iconImageView.SetImageResource(Resource.Drawable.proteins_big);
                    }

                    ImageView deleteImageView = view.FindViewById<ImageView>(Resource.Id.imageViewDelete);
                    // Tints the delete icon pure red (RGB 255, 0, 0) on every entry row.
                    deleteImageView.SetColorFilter(new Color(255, 0, 0));
                }
            }
            return view;
        }

        public override int Count
        {
            // A null list reports zero rows, so the adapter can be created with null items before
            // SetData is called.
            get { return items != null ? items.Count : 0; }
        }
        #endregion
    }

}
