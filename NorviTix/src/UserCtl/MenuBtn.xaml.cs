/*
 * Wraps an inner image button btn and a label lbl_Text, exposing their image and text as its own
 * properties and, when Square is true, keeping the border bd square. A tap gesture and the
 * button's own click both raise the single OnClicked event.
 */
using System;
using System.Linq;


using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;

using SgDev;
using BradeNor;

using Microsoft.Maui.Controls.Shapes;



namespace NorviTix.UserCtl {
    public partial class MenuBtn : ContentView {

        private bool _square=true;
        public MenuBtn() {
            InitializeComponent();
        }

        //----------------------------
        // ImageButtonEx의 속성을 여기로 가져옴
        // 내부 btn 액세스
        public ImageSource Source {
            get { return btn.Source; }
            set { btn.Source = value; }
        }
        public string Text {
            get { return lbl_Text.Text; }
            set { lbl_Text.Text = value; }
        }

        public bool Square {
            get { return _square; }
            // Setting Square only stores the flag; the border is resized at the next size
            // allocation, not here.
            set { _square = value; }
        }

        public ImageSource NorImage {
            get { return btn.NorImage; }
            set { btn.NorImage = value; }
        }

        public ImageSource PreImage {
            get { return btn.PreImage; }
            set { btn.PreImage = value; }
        }

        /// <summary>
        /// Returns early while bd is unset; otherwise both sides of bd get the smaller allocated
        /// dimension, e.g. 120x80 gives an 80x80 border.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            if (bd == null) return;
            if (_square) {
                double size = Math.Min(width, height);
                bd.WidthRequest = size; bd.HeightRequest = size;
            }

        }


        /// <summary>
        /// Both handlers pass this control as sender, not the inner button or gesture, so
        /// subscribers see the MenuBtn.
        /// </summary>
        public event EventHandler<EventArgs> OnClicked;
        private void OnTapped(object sender, TappedEventArgs e) {
            OnClicked?.Invoke(this, e);
        }
        private void btn_Clicked(object sender, EventArgs e) {
            OnClicked?.Invoke(this, e);
        }


    }
}
