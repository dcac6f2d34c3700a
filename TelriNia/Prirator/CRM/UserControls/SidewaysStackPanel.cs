/*
 * Lays out children in one line that runs from top to bottom, with each child turned a quarter
 * turn. MeasureOverride measures each child as if it were laid out left to right and then swaps
 * the axes of the total. ArrangeOverride stacks the child slots down the panel and uses a render
 * transform to rotate each child into its slot.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class SidewaysStackPanel : Panel
    {

        public SidewaysStackPanel()
            : base()
        {
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            double width = 0;

            foreach (UIElement element in Children)
            {
                // Width is unbounded and height is capped at the panel's width, because after the
                // rotation a child's height lies across the panel.
                element.Measure(new Size(double.PositiveInfinity, availableSize.Width));
                width += element.DesiredSize.Width;
                height = System.Math.Max(height, element.DesiredSize.Height);
            }

            // The axes are swapped here, so the panel's desired width is the tallest child and its
            // desired height is the sum of the widths; children of 50x20 and 30x25 give Size(25,
            // 80).
            return new Size(height, width);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement element in Children)
            {

                // Each slot starts at vertical offset x, has the child's unrotated width, and is
                // as tall as the panel is wide.
                Rect r = new Rect(0, x, element.DesiredSize.Width, finalSize.Width);
                element.Arrange(r);
                x += element.DesiredSize.Width;

                RotateTransform rotateTransform = new RotateTransform();
                rotateTransform.Angle = 90;
                TranslateTransform translateTransform = new TranslateTransform();
                // A 90-degree rotation about the element's origin swings its content to the left
                // of the slot, so this shift moves it back by the panel width.
                translateTransform.X = finalSize.Width;
                TransformGroup transformGroup = new TransformGroup();

                transformGroup.Children.Add(rotateTransform);
                transformGroup.Children.Add(translateTransform);
                element.RenderTransform = transformGroup;
            }

            return finalSize;
        }        
    }
}
