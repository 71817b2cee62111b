/*
 * Holds the label, color, style and callbacks for one alert button; the caller passes a plain
 * action, a string-taking action, or neither.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvmeZa.Constant;

namespace EvmeZa
{
    public class TTAlertButton
    {
        public string text = "";
        public Color customColor = ColorExt.HeaderStartColor;
        public TTAlertButtonType btnType;

        public Action action;
        public Action<string> actionWithString;

        public TTAlertButton(string text, TTAlertButtonType btnType = TTAlertButtonType.Default, Action handler = null, Action<string> handlerWithString = null)
        {
            this.text = text;
            this.btnType = btnType;

            this.action = handler;
            this.actionWithString = handlerWithString;
        }
    }
}
