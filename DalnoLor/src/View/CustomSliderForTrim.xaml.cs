/*
 * A WPF slider control that pauses playback through a shared view model when its thumb is grabbed,
 * then turns each drag step into a position value kept within the in and out values.
 * SetDataContext must be called before any drag, because both handlers use the stored view model.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DalnoLor.ViewModel;

namespace DalnoLor.View
{
    /// <summary>
    /// CustomSliderForTrim.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomSliderForTrim : UserControl
    {
        private CNorbelioTrimWindowViewModel ViewModel;
        public CustomSliderForTrim()
        {
            InitializeComponent();

        }

        public void SetDataContext(CNorbelioTrimWindowViewModel parentViewModel)
        {
            ViewModel=parentViewModel;
            this.DataContext = ViewModel;
        }

        private void sliderThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ViewModel.Pause();
        }

        private void sliderThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The new thumb coordinate is the view model's current thumb coordinate plus this
            // step's horizontal offset.
            double ItemCoord = ViewModel.CurrentSliderThumbCoord + e.HorizontalChange;
            long value;
            value = ViewModel.Coord2Value(ItemCoord);
            value = ViewModel.Value2FrameTop(value);
            // Only the bound in the direction of movement is checked, and a zero offset applies no
            // clamp.
            if (e.HorizontalChange > 0)
            {
                // OutPosValueよりもプラスか？
                if (value > ViewModel.OutPosValue)
                {
                    value = ViewModel.OutPosValue;
                }
            }
            else if (e.HorizontalChange < 0)
            {
                // InPosValueよりもマイナスか？
                if (value < ViewModel.InPosValue)
                {
                    value = ViewModel.InPosValue;
                }
            }
            ViewModel.SetCurrentPosValue(value);
        }
    }
}
