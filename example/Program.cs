using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Example;

// A short scripted session: the plug-in loads, a level is built, and the player equips the sword, swings
// it at the enemy, drops it, pings the enemy and opens the map. After each step the HUD's labels and the
// item-info line are printed; the plug-in's log lines appear as they are written.
Host.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config"));
Level level = Level.Load();

void Show(string step)
{
    Console.WriteLine($"-- {step}");
    Console.WriteLine($"   item info: {level.ItemInfo.text}");
    Console.WriteLine($"   HUD: {string.Join(" | ", level.HudTexts())}");
}

level.LookAt(level.Sword.transform.position);
Engine.Step();
Show("look at the sword");

Host.Tap(Key.E);
Engine.Run(0.3f);
Show("press E (Interact)");

level.LookAt(level.Enemy.CenterTransform.position);
Host.Tap(Mouse.current.leftButton);
Engine.Run(0.1f);
Show($"swing at the enemy (its health: {level.Enemy.Health.healthCurrent}/{level.Enemy.Health.health})");

Host.Tap(Key.Q);
Engine.Run(0.5f);
Show("press Q (drop)");

// The sword was let go where it was held, so the ping aims past it, at the enemy's legs.
level.LookAt(level.Enemy.transform.position + Vector3.up * 0.8f);
Host.Tap(Mouse.current.middleButton);
Show("middle mouse (ping)");

Keyboard.current[Key.Tab].Press();
Engine.Run(0.2f);
Show("hold Tab (map)");
Keyboard.current[Key.Tab].Release();
