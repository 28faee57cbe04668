// The host's part, short: what the loader and the game do. It points the loader at its config folder, adds the
// plug-in to a GameObject, has the game make a plain level and its local player, and runs frames while the player
// walks toward the monster, runs around near it, and once bitten walks away, as someone playing would.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Traqueur;
using UnityEngine;

Paths.ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
PlayerAvatar me = Game.AddPlayer("Alex", new Vector3(0f, 0f, -20f), true);
Game.GenerateLevel();

float turn = 0f;
Engine.Run(120f, () =>
{
    // A host with [Debug] EnableSpawnKey on would try the spawn key once.
    if (Time.time > 6f && Time.time - Time.deltaTime <= 6f) Input.Press(KeyCode.F5);
    var monster = UnityEngine.Object.FindObjectsOfType<TraqueurAI>().FirstOrDefault();
    if (!monster || me.tumble.isTumbling || me.isDisabled) return;
    Vector3 to = monster.transform.position - me.transform.position;
    to.y = 0f;
    float speed = 1f;
    // Bitten once: walk away, too slowly to be heard.
    if (me.playerHealth.health < 100) to = -to;
    else if (to.magnitude < 7f)
    {
        // Near it: run back and forth across its front, and freeze at the hiss.
        if (monster.state == TraqueurAI.State.Crouch || monster.state == TraqueurAI.State.Leap) return;
        speed = 4f;
        if ((turn -= Time.deltaTime) <= 0f) turn = 1f;
        to = Vector3.Cross(to, Vector3.up) * (turn > 0.5f ? 1f : -1f);
    }
    me.transform.rotation = Quaternion.LookRotation(to.normalized);
    me.transform.position += to.normalized * (speed * Time.deltaTime);
});
Console.WriteLine($"{me.playerName}'s health at the end: {me.playerHealth.health}");
