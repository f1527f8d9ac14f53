/*
 * Draws a sphere, a box and two cylinders in a Direct3D scene, with their placement, tilt, spin
 * and tint driven by two Spring instances. On each tick of the timer, the yaw spring's cea takes
 * the motion source's cep and the pitch spring's cea takes its ceq. Draw reads each spring's cek
 * and cel, positions the shapes with chained matrices and colours them through BlendColor. Dispose
 * unsubscribes from the timer and releases all three meshes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using XmlInterfaces;
using App.Catalog;
using App.Dynamics;
using m;
namespace Showcase {
    public class PrimitiveShowcase : RenderScene {
        private FrameTimer timer;
        private MotionSource motionSource;
        private PrimitiveShowcase.Spring pitchSpring;
        private PrimitiveShowcase.Spring yawSpring;
        private ShapeMesh sphereMesh;
        private ShapeMesh boxMesh;
        private ShapeMesh cylinderMesh;
        private const int SphereRadius = 12;
        private const int BoxWidth = 24;
        private const int CylinderRadius = 3;
        private const float OffsetScaleX = 160f;
        private const float OffsetScaleY = 160f;
        private const float SpinScale = 500f;
        private const float ColorScale = 10f;
        public PrimitiveShowcase(Microsoft.DirectX.Direct3D.Device device, FrameTimer frameTimer, MotionSource source) : base(device) {
            timer = frameTimer;
            timer.Tick += new System.EventHandler(OnTimerTick);
            motionSource = source;
            pitchSpring = new PrimitiveShowcase.Spring(frameTimer);
            pitchSpring.cec = 0.7f;
            pitchSpring.ceb = (float)System.Math.PI;
            yawSpring = new PrimitiveShowcase.Spring(frameTimer);
            // The yaw spring copies both settings from the pitch spring, so the two axes respond
            // alike.
            yawSpring.cec = pitchSpring.cec;
            yawSpring.ceb = pitchSpring.ceb;
            sphereMesh = ShapeMesh.mk(device, Microsoft.DirectX.Direct3D.Mesh.Sphere(device, SphereRadius, 8, 8));
            boxMesh = ShapeMesh.mk(device, Microsoft.DirectX.Direct3D.Mesh.Box(device, BoxWidth, 12f, 48f));
            cylinderMesh = ShapeMesh.mk(device, Microsoft.DirectX.Direct3D.Mesh.Cylinder(device, CylinderRadius, CylinderRadius, 48f, 4, 1));
            ln.X = -20;
            lo.Width = 48;
            lo.Height = lo.Width;
            cdv = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        }
        private void OnTimerTick(object sender, System.EventArgs args) {
            yawSpring.cea = motionSource.cep;
            pitchSpring.cea = motionSource.ceq;
        }
        public override void Draw(RenderContext context) {
            // This centres a span of lo.Height vertically: a 600-pixel back buffer with lo.Height
            // 48 gives 276.
            ln.Y = (context.ccz.PresentationParameters.BackBufferHeight - lo.Height) / 2;
            base.Draw(context);
            // Each spring contributes cek plus a quarter of cel, so the tint and spin react to
            // both terms of both axes.
            float motion = ((IMotionState)pitchSpring).cek + 0.25f * ((IMotionState)pitchSpring).cel + ((IMotionState)yawSpring).cek + 0.25f * ((IMotionState)yawSpring).cel;
            // The absolute value keeps BlendColor's input at zero or above.
            System.Drawing.Color color = BlendColor(System.Math.Abs(ColorScale * motion));
            // With SphereRadius 12 and a scale of 160, a cek of 0.01 shifts the figure 19.2 units.
            System.Drawing.PointF offset = new System.Drawing.PointF(OffsetScaleX * (SphereRadius * ((IMotionState)yawSpring).cek), OffsetScaleY * (SphereRadius * ((IMotionState)pitchSpring).cek));
            // The square makes the spin the same for positive and negative motion.
            float spin = SpinScale * (motion * motion);
            // The x and y centres come from lo, and the y term is negated while x is not; z is
            // fixed at 300.
            Microsoft.DirectX.Matrix baseTransform = Microsoft.DirectX.Matrix.Translation((float)(lo.Left) + (float)(lo.Width) / 2f + offset.X, -lo.Top - lo.Height / 2f + offset.Y, 300f);
            context.ccz.Transform.World = baseTransform;
            sphereMesh.mh(color);
            sphereMesh.ml(context);
            // Direct3D matrices multiply left to right, so the tilt from the offset is applied
            // before the base translation.
            Microsoft.DirectX.Matrix bodyTransform = Microsoft.DirectX.Matrix.RotationY(-offset.X / 60f) * Microsoft.DirectX.Matrix.RotationX(offset.Y / 60f) * baseTransform;
            context.ccz.Transform.World = Microsoft.DirectX.Matrix.Translation(0f, 0f, 36f) * bodyTransform;
            boxMesh.mh(color);
            boxMesh.ml(context);
            Microsoft.DirectX.Matrix armOffset = Microsoft.DirectX.Matrix.Translation(0f, 0f, 24f);
            // The arm is pushed 24 along z, spun about Y, then set 15 to the left and 12 forward
            // in body space.
            context.ccz.Transform.World = armOffset * Microsoft.DirectX.Matrix.RotationY(-spin) * Microsoft.DirectX.Matrix.Translation(-15f, 0f, 12f) * bodyTransform;
            cylinderMesh.mh(color);
            cylinderMesh.ml(context);
            // The right arm uses the opposite spin, so the two arms turn in opposite directions.
            context.ccz.Transform.World = armOffset * Microsoft.DirectX.Matrix.RotationY(spin) * Microsoft.DirectX.Matrix.Translation(15f, 0f, 12f) * bodyTransform;
            cylinderMesh.ml(context);
        }
        private System.Drawing.Color BlendColor(float intensity) {
            // Red rises from 128 to 192 as intensity goes from 0 to 0.5, and green falls from 192
            // to 128 over the same range. At 0.25 both are 160.
            int red = (int)(128f + System.Math.Max(System.Math.Min(2f * intensity, 1f), 0f) * 64f);
            int green = (int)(128f + System.Math.Max(System.Math.Min((-2f) * intensity + 1f, 1f), 0f) * 64f);
            int blue = 128;
            return System.Drawing.Color.FromArgb(red, green, blue);
        }
        public override void Dispose() {
            // Removing a new delegate built from the same method and instance still unsubscribes,
            // because delegate equality compares target and method.
            timer.Tick -= new System.EventHandler(OnTimerTick);
            sphereMesh.Dispose();
            boxMesh.Dispose();
            cylinderMesh.Dispose();
            base.Dispose();
        }
        private class Spring : SpringBase {
            private const int HistoryLength = 250;
            private Accumulator accumulator;
            public Spring(FrameTimer frameTimer) : base(frameTimer) {
                accumulator = new Accumulator(HistoryLength);
            }
            protected override void OnTick(object sender, System.EventArgs args) {
                accumulator.nv(nh, ov.TicksLastStep);
                base.OnTick(sender, args);
            }
            /// <summary>
            /// The result has the form of a damped oscillator's acceleration, with nf in the
            /// damping term and ne squared on position, plus the difference accumulator.ced minus
            /// nh.
            /// </summary>
            protected override float __n5feceb66ffc86f38d952786c(float position, float velocity) {
                return (-2f) * nf * ne * velocity - ne * ne * position + accumulator.ced - nh;
            }
        }
    }
}
