/*
 * Gives a table cell's icon a rotating animation. The first Icon assignment creates a sublayer
 * inside the icon view's layer, and later assignments only swap that sublayer's image.
 * StartAnimating and StopAnimating add or remove a roll rotation on that sublayer.
 */
using AppKit;
using CoreAnimation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class AnimatingIconWithViewTableCell : IconWithViewTableCell
    {
        CALayer _layer;
        CABasicAnimation _animation;

        public AnimatingIconWithViewTableCell() : base()
        {
            WantsLayer = true;

            _animation = _animation ?? UIExtensions.GetAnimationForRotation(RotationAxis.Roll);

            IconView.WantsLayer = true;
        }

        public override NSImage Icon
        {
            set
            {
                if(_layer == null)
                {
                    _layer = UIExtensions.LayerFromImage(value);
                    IconView.Layer.AddSublayer(_layer);
                }
                _layer.Contents = value.CGImage;
            }
        }

        /// <summary>
        /// Icon must be set first, since only its setter creates _layer.
        /// </summary>
        public void StartAnimating()
        {
            _layer.AddAnimation(_animation, null);
        }

        public void StopAnimating()
        {
            _layer.RemoveAllAnimations();
        }
    }
}
