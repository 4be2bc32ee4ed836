// Lets src/ write both `TpuShortcut` (with a using of this namespace) and `TpuShortcutBar.TpuShortcut`.
global using TpuShortcutBar = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
