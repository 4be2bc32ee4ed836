using DRAVEVIO.Robotics.Paint.TPU;
using Xunit;

namespace PaintTpu.Tests
{
    public class ShellTests
    {
        [Fact]
        public void EachConfiguredScreenIsCreatedInitialisedAndClosed()
        {
            using (Pendant p = new Pendant())
            {
                Assert.Equal(new[] { "ProgramEditor", "ProgramData", "Production" }, p.App.ScreenNames);
                foreach (string name in p.App.ScreenNames)
                {
                    TpuWindowBase window = p.Open(name);
                    Assert.NotNull(window);
                    Assert.Same(window, p.App.ActiveWindow);
                    Assert.True(window.IsDataInitialized, name);
                    p.App.PressKey(enumKeys.Cancel);
                    p.App.WaitForIdle();
                    Assert.Null(p.App.ActiveWindow);
                }
            }
        }
    }
}
