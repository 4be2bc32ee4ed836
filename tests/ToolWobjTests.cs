/*
 * Exercises tool and work-object definition in Program Data: the robot is moved by stepping the
 * sample program's PROC calib or paintPanel with F5, each pose is recorded with ModPos, and the
 * result popup and the declaration written to MainModule are checked. The last test calls the
 * controller's calibration functions directly on poses built from known tool, user and object
 * frames and checks that those frames come back. Step polls the program pointer rather than
 * relying on idle waits, since stepping runs in the controller. DeclarationOf and Numbers turn
 * module text into numbers that Near compares within a tolerance.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Math;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using IRC5 = DRAVEVIO.Robotics.Paint.Controller.IRC5;
using Mode = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.TcpCalibrationMode;

namespace PaintTpu.Tests
{
    /// <summary>
    /// Program Data's Edit.Define for a tooldata and a wobjdata, the robot moved by stepping (F5)
    /// through the sample program's PROC calib; and the calibration maths on known points.
    /// </summary>
    public class ToolWobjTests
    {
        /// <summary>
        /// Controller calls return their codes as uint, so Ok is cast once for comparing.
        /// </summary>
        const uint Ok = (uint)IRC5.RobReturnCodes.Ok;

        static IRC5.Rapid.Task Rob1(Pendant p)
        {
            return p.Controller.Rapid.GetTask("T_ROB1");
        }

        /// <summary>Program pointer on calib's first move, then <paramref name="steps"/> F5 presses.</summary>
        static void PointerToCalib(Pendant p, int steps)
        {
            // Setting the URL puts the pointer on calib's first move; each Step then runs one
            // instruction.
            Assert.Equal(Ok, Rob1(p).ProgramPointer.SetUrl("/RAPID/T_ROB1/MainModule/calib"));
            for (int i = 0; i < steps; i++)
            {
                Step(p);
            }
        }

        /// <summary>F5 as the user presses it; waits until the step has moved the program pointer.</summary>
        static void Step(Pendant p)
        {
            IRC5.Rapid.Task task = Rob1(p);
            string before = task.ProgramPointer.ToString();
            p.App.PressKey(enumKeys.F5);
            // Polls until the pointer text has changed and the task no longer runs, at most 200
            // times 25 ms, about five seconds; a timeout is not reported here.
            for (int i = 0; i < 200 && (task.ProgramPointer.ToString() == before || task.ExecutionState == IRC5.Rapid.ExecutionState.Running); i++)
            {
                Thread.Sleep(25);
            }
            p.App.WaitForIdle();
        }

        static void Press(Pendant p, string shortcut)
        {
            Assert.True(p.App.PressShortcut(shortcut), shortcut);
            p.App.WaitForIdle();
        }

        static string DeclarationOf(Pendant p, string name)
        {
            IRC5.Rapid.Module module = Rob1(p).GetModule("MainModule");
            // Matching " name :=" with a leading space keeps names that only end in the wanted
            // name from matching; Single throws on none or several lines, and Trim drops
            // indentation and any carriage return Split leaves.
            return module.GetText(module.TextRange).Split('\n').Single(l => l.Contains(" " + name + " :=")).Trim();
        }

        static double[] Numbers(string text)
        {
            // Picks out signed decimals with an optional exponent; words give nothing.
            // "[TRUE,[[0,0,150],[1,0,0,0]]" gives 0,0,150,1,0,0,0, and "ROB_1" gives 1.
            return System.Text.RegularExpressions.Regex.Matches(text, @"-?[0-9.]+(E-?[0-9]+)?")
                .Cast<System.Text.RegularExpressions.Match>().Select(m => double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        static string[] Column(Control parent, int column)
        {
            TpuGrid grid = Find(parent);
            // Includes header rows, so row 4 in DefineTool's first column is the fifth grid row.
            return Enumerable.Range(0, grid.Items.Rows).Select(r => grid.Items[column, r].Text).ToArray();
        }

        static TpuGrid Find(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                // Depth-first; returns the first grid found, or null when there is none.
                TpuGrid found = c as TpuGrid ?? Find(c);
                if (found != null) return found;
            }
            return null;
        }

        static void Near(double[] expected, double[] actual, double tolerance)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                // Each difference must be strictly below the tolerance; the message lists all
                // actual values.
                Assert.True(System.Math.Abs(expected[i] - actual[i]) < tolerance, string.Join(",", actual));
            }
        }

        static double[] Xyz(Vector v)
        {
            return new[] { v.X, v.Y, v.Z };
        }

        [Fact]
        public void DefineToolTeachesTGunFromFourCalibPosesAndWritesIt()
        {
            using (Pendant p = new Pendant())
            {
                // The pointer starts on calib's first move with no step; each loop pass steps and
                // then records, four poses in all.
                PointerToCalib(p, 0);
                p.Open("ProgramData");
                Press(p, "Edit.Define");
                Assert.IsType<TpuWndDefineTool>(p.App.ActiveWindow);
                for (int i = 0; i < 4; i++)
                {
                    Step(p);
                    Press(p, "ModPos");
                }
                // Row 4 shows the last recorded point.
                Assert.Equal("[1039.3,0.0,691.5]", Column(p.App.ActiveWindow, 1)[4]);
                Press(p, "OK");

                // Min, max, mean error, then X, Y, Z of the TCP.
                Assert.IsType<TpuPopupTeachResult>(p.App.ActivePopup);
                // All poses share one TCP, so the three errors are zero and the TCP comes out at z
                // 150.
                Assert.Equal(new[] { "0.0 mm", "0.0 mm", "0.0 mm", "0.0 mm", "0.0 mm", "150.0 mm" }, Column(p.App.ActivePopup, 1));
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();

                Assert.IsType<TpuWndDataBrowser>(p.App.ActiveWindow);
                string tGun = DeclarationOf(p, "tGun");
                Assert.StartsWith("PERS tooldata tGun := [TRUE,[[", tGun);
                Assert.EndsWith("]],[2.5,[0,0,60],[1,0,0,0],0,0,0]];", tGun);
                // TRUE yields no number, so the first seven are tframe's translation and
                // quaternion; mass and load stay as checked by EndsWith.
                Near(new double[] { 0, 0, 150, 1, 0, 0, 0 }, Numbers(tGun).Take(7).ToArray(), 0.02);
            }
        }

        [Fact]
        public void MeasureWorkObjectStoresUserFrameOfWobjTableFromCalibPoints()
        {
            using (Pendant p = new Pendant())
            {
                // Starts four steps into calib, past the moves the tool test records.
                PointerToCalib(p, 4);
                p.Open("ProgramData");
                Press(p, "DataTypes.Used");
                p.App.PressKey(enumKeys.DownArrowKey); // tooldata -> wobjdata
                p.App.WaitForIdle();
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();
                p.App.PressKey(enumKeys.DownArrowKey); // wobjPanel -> wobjTable
                p.App.WaitForIdle();
                Press(p, "Edit.Define");
                Assert.IsType<TpuWndMeasureWObj>(p.App.ActiveWindow);
                for (int i = 0; i < 3; i++)
                {
                    Step(p);
                    Press(p, "ModPos");
                }
                // Row 0 of column 1 is the "Status" header; the next three rows are the recorded
                // points.
                Assert.Equal(new[] { "Status", "986.6, -350.0, 300.0", "1246.4, -200.0, 300.0", "775.0, -183.5, 300.0" }, Column(p.App.ActiveWindow, 1));
                Press(p, "OK");
                // The results popup comes after the calibration finishes, so it is polled for up
                // to about five seconds.
                for (int i = 0; i < 200 && p.App.ActivePopup == null; i++)
                {
                    Thread.Sleep(25);
                    p.App.WaitForIdle();
                }

                Assert.IsType<TpuPopupMeasuringResults>(p.App.ActivePopup);
                // Origin 900,-400,300 and a 30 degree rotation about z.
                Assert.Equal(new[] { "User", "900.0", "-400.0", "300.0", "0.00", "0.00", "30.00" }, Column(p.App.ActivePopup, 1));
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();

                Assert.IsType<TpuWndDataBrowser>(p.App.ActiveWindow);
                string wobjTable = DeclarationOf(p, "wobjTable");
                Assert.StartsWith("PERS wobjdata wobjTable := [FALSE,TRUE,\"\",[[", wobjTable);
                Assert.EndsWith("]],[[0,0,0],[1,0,0,0]]];", wobjTable);
                // FALSE, TRUE and "" give no numbers, so the first seven are the user frame;
                // rotating 30 degrees about z gives the quaternion cos 15° = 0.965926 and sin 15°
                // = 0.258819 in w and z.
                Near(new[] { 900, -400, 300, 0.965926, 0, 0, 0.258819 }, Numbers(wobjTable).Take(7).ToArray(), 0.01);
            }
        }

        /// <summary>Program Data > wobjdata > wobjTable (the second in the list) > Edit.Define.</summary>
        static void DefineWobjTable(Pendant p)
        {
            // Same path as the previous test, but Down and Enter in the type popup are pressed
            // without an idle wait between them.
            p.Open("ProgramData");
            Press(p, "DataTypes.Used");
            p.App.PressKey(enumKeys.DownArrowKey);
            p.App.PressKey(enumKeys.EnterKey);
            p.App.WaitForIdle();
            p.App.PressKey(enumKeys.DownArrowKey);
            p.App.WaitForIdle();
            Press(p, "Edit.Define");
            Assert.IsType<TpuWndMeasureWObj>(p.App.ActiveWindow);
        }

        [Fact]
        public void MovedUserFrameOpenedAgainListsObjectPointsAndCalibratesInTheUnitsWobj()
        {
            using (Pendant p = new Pendant())
            {
                // wobjTable's user frame moved by ROB_1, whose last move (pStart of paintPanel) used wobjPanel.
                Assert.Equal(Ok, p.Controller.Rapid.SetValue("wobjTable", "[FALSE,FALSE,\"ROB_1\",[[900,-400,300],[1,0,0,0]],[[0,0,0],[1,0,0,0]]]"));
                // One step through paintPanel's first move, so the robot's last move used
                // wobjPanel.
                Assert.Equal(Ok, Rob1(p).ProgramPointer.SetUrl("/RAPID/T_ROB1/MainModule/paintPanel"));
                Step(p);
                DefineWobjTable(p);
                // Cancel closes the measure window; Define on wobjTable again must then list only
                // object points, since the frame is moved by ROB_1.
                Press(p, "Cancel");
                p.App.PressKey(enumKeys.DownArrowKey); // wobjTable, the last row, again
                Press(p, "Edit.Define");
                Assert.Equal(new[] { "Point", "Object point X 1", "Object point X 2", "Object point Y 1" }, Column(p.App.ActiveWindow, 0));
                // pStroke1..3 of wobjPanel: world [1050,250,420], [1450,250,420], [1450,350,420].
                for (int i = 0; i < 3; i++)
                {
                    Step(p);
                    Press(p, "ModPos");
                }
                Press(p, "OK");
                p.Until(() => p.App.ActivePopup is TpuPopupMeasuringResults);
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();
                // Skip(1) drops the 1 taken from "ROB_1"; the remaining fourteen are user frame
                // 1000,200,400 and object frame 450,50,20, both unrotated.
                Near(new double[] { 1000, 200, 400, 1, 0, 0, 0, 450, 50, 20, 1, 0, 0, 0 }, Numbers(DeclarationOf(p, "wobjTable")).Skip(1).ToArray(), 0.01);
            }
        }

        [Fact]
        public void FailedCalibrationTakesTheWaitingMessageAway()
        {
            using (Pendant p = new Pendant())
            {
                DefineWobjTable(p);
                // Three times the same point: no frame.
                for (int i = 0; i < 3; i++)
                {
                    Press(p, "ModPos");
                }
                Press(p, "OK");
                p.Until(() => p.App.ActivePopup is TpuPopupMessage);
                // Once the failure message shows, the application's message text is empty, so no
                // waiting message is left.
                Assert.Equal("", p.App.MessageText);
            }
        }

        [Fact]
        public void CalibrationsRecoverKnownToolUserFrameAndObjectFrame()
        {
            using (Pendant p = new Pendant())
            {
                IRC5.Rapid.Task task = Rob1(p);
                // Converts degrees to radians for FromEulerAngles.
                double deg = System.Math.PI / 180;

                // Four flange poses with the TCP t of a tool on one point c.
                Vector t = new Vector(10, -20, 200);
                Vector c = new Vector(1000, 200, 400);
                // Each translation is c minus the rotated TCP, so each flange pose puts tool point
                // t exactly on c.
                Transformation[] poses = new[] { new[] { 180, 0, 0 }, new[] { 150, 20, 0 }, new[] { 200, -10, 40 }, new[] { 170, 30, -60 } }
                    .Select(a => Rotation.FromEulerAngles(a[0] * deg, a[1] * deg, a[2] * deg))
                    .Select(r => new Transformation(c - r.Rotate(t), r)).ToArray();
                Transformation tcp;
                double e1, e2, e3;
                // ThreePoint mode with the four poses must return t as the TCP and three errors of
                // zero within 1e-6.
                Assert.Equal(Ok, task.CalibrateTCP(Mode.ThreePoint, poses, out tcp, out e1, out e2, out e3));
                Near(Xyz(t), Xyz(tcp.Translation), 1e-6);
                Near(new double[] { 0, 0, 0 }, new[] { e1, e2, e3 }, 1e-6);

                // Elongator X and Z: point 3's orientation, the flange 100 mm back along the tool's axis.
                Rotation tool = Rotation.FromEulerAngles(0, 30 * deg, 10 * deg);
                Transformation p3 = poses[2];
                // Moves the flange 100 mm back along a tool axis, turned into world coordinates by
                // pose 3's rotation, keeping that rotation.
                Func<Vector, Transformation> back = axis => new Transformation(p3.Translation - p3.Rotation.Rotate(tool.Rotate(axis)) * 100, p3.Rotation);
                Transformation taught;
                // FivePoint gets the first result, pose 3 and the two elongator poses, and must
                // recover both t and the tool's orientation.
                Assert.Equal(Ok, task.CalibrateTCP(Mode.FivePoint, new[] { tcp, p3, back(new Vector(1, 0, 0)), back(new Vector(0, 0, 1)) }, out taught, out e1, out e2, out e3));
                Near(Xyz(t), Xyz(taught.Translation), 1e-6);
                Assert.True(taught.Rotation.AngleTo(tool) < 1e-6);

                // User frame from X1, X2 (on its x axis) and Y1 (its origin's foot on that axis).
                Transformation user = new Transformation(new Vector(900, -400, 300), Rotation.FromEulerAngles(0, 0, 30 * deg));
                // X1 at 100 and X2 at 400 on the frame's x axis, Y1 at y 250; each is mapped
                // through the frame and paired with an identity rotation.
                Func<Transformation, Transformation[]> points = frame => new[] { new Vector(100, 0, 0), new Vector(400, 0, 0), new Vector(0, 250, 0) }
                    .Select(v => new Transformation(frame.TransformPoint(v), new Rotation())).ToArray();
                Transformation frame1;
                Assert.Equal(Ok, task.CalibrateFrame(points(user), out frame1));
                Near(Xyz(user.Translation), Xyz(frame1.Translation), 1e-6);
                Assert.True(frame1.Rotation.AngleTo(user.Rotation) < 1e-9);

                // Object frame in that user frame, from the same three points taken on the object.
                Transformation obj = new Transformation(new Vector(50, 60, 0), Rotation.FromEulerAngles(0, 0, -45 * deg));
                Transformation frame2;
                // Points taken on user * obj, calibrated relative to user, must give obj itself.
                Assert.Equal(Ok, task.CalibrateObjectInFrame(user, points(user * obj), out frame2));
                Near(Xyz(obj.Translation), Xyz(frame2.Translation), 1e-6);
                Assert.True(frame2.Rotation.AngleTo(obj.Rotation) < 1e-9);
            }
        }
    }
}
