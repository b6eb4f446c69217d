/*
 * Holds a titled value for display plus a separate tooltip value. The two-argument constructor
 * reuses the value as the tooltip, while the three-argument one turns a DateTime tooltip into its
 * long date and long time strings joined by a space.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DalmeLio.Browser.Messages;
using DalmeLio.Core.Misc;

namespace DalmeLio.Browser.Models
{
    public class DisplayProperty
    {
        private string _title;

        private object _value;

        private object _tooltipValue;

        public DisplayProperty(string title, object value)
        {
            Title = title;
            Value = value;
            TooltipValue = value;
        }

        public DisplayProperty(string title, object value, object tooltipValue)
        {
            Title = title;
            Value = value;
            if (tooltipValue is DateTime)
            {
                var dt = (DateTime)tooltipValue;
                TooltipValue = dt.ToLongDateString() + @" " + dt.ToLongTimeString();
            }
            else
            {
                TooltipValue = tooltipValue;
            }
        }

        public string Title
        {
            get => _title;
            private set => _title = value;
        }

        /// <summary>
        /// Protected setters let derived types replace Value and TooltipValue, while Title is fixed
        /// once a constructor sets it.
        /// </summary>
        public object Value
        {
            get => _value;
            protected set => _value = value;
        }

        public object TooltipValue
        {
            get => _tooltipValue;
            protected set => _tooltipValue = value;
        }
    }
}
