/*
 * Checks the hand-held tools that move, raise, turn and scale the player, quit, and hide marked
 * objects, and checks the selector that follows the right hand. Each tool is driven by grabbing it
 * and then sending stick, button or pose commands. The expected numbers show each tool's rate per
 * frame and how the player's scale enters it.
 */
using UnityEngine;
using Xunit;

public class ViewerTests : SceneTest
{
    [Fact]
    public void CtrlPlayerPosMovesAlongTheHeadsFacingScaledWithPlayer()
    {
        Find("Player").transform.localScale = new Vector3(2, 2, 2);
        Run("turn head 0 90 0\ngrab R CtrlPlayerPos\nstick R 0 1\nframes 10");
        // Facing 90 degrees about y turns forward into +x. Moving 0.4 over 10 frames at scale 2 is
        // 0.02 per frame per unit of scale.
        Near(new Vector3(0.4f, 0, 0), Find("Player").transform.position);
    }

    [Fact]
    public void CtrlPlayerHeightMovesPlayerUpWithTheStick()
    {
        Run("grab L CtrlPlayerHeight\nstick L 0.5 -1\nframes 5");
        // Only the stick's vertical axis counts: -1 held for 5 frames gives -0.1, which is 0.02
        // per frame.
        Near(new Vector3(0, -0.1f, 0), Find("Player").transform.position);
    }

    [Fact]
    public void CtrlPlayerAngleTurnsPlayerAboutTheHead()
    {
        Run("move head 0.5 1.6 0\ngrab R CtrlPlayerAngle\nstick R 1 0\nframes 90");
        // Ninety frames at full right give 90 degrees, one degree per frame. The head keeps its
        // world position, so the turn pivots on the head.
        Near(90, Find("Player").transform.eulerAngles.y, 0.01f);
        Near(new Vector3(0.5f, 1.6f, 0), Find("head").transform.position);
    }

    [Fact]
    public void CtrlPlayerScaleShrinksPlayerAndShiftsIt()
    {
        Run("grab R CtrlPlayerScale\nstick R 0 1\nframes 1");
        Near(new Vector3(0.98f, 0.98f, 0.98f), Find("Player").transform.localScale);
        // One frame at full forward scales the player by 0.98 and shifts its height to 0.98 / 50.
        Near(0.98f / 50f, Find("Player").transform.position.y);
    }

    [Fact]
    public void ExitQuitsOnTheSecondButtonOnly()
    {
        Run("grab R Exit\npress R A\nframes 2");
        Assert.False(Engine.QuitRequested);
        Run("press R B\nframes 1\nmove Player 5 5 5");
        // Pressing A alone never quits; pressing B then does. A later move command leaves the
        // player at the origin.
        Assert.True(Engine.QuitRequested);
        Near(Vector3.zero, Find("Player").transform.position);
    }

    [Fact]
    public void HideFlipsTheMarkerLayerOnEachPress()
    {
        var cam = Find("head").GetComponent<Camera>();
        Run("grab L Hide\npress L B\nframes 1\npress L A\nframes 3");
        // Holding A for three frames flips the mask only once, clearing the bit worth 256. A fresh
        // press after release sets all bits again.
        Assert.Equal(~256, cam.cullingMask);
        Run("release L A\nframes 1\npress L A\nframes 1");
        Assert.Equal(-1, cam.cullingMask);
    }

    [Fact]
    public void SelectorFollowsTheRightHandAndScalesWithPlayer()
    {
        Run("move R 1 2 3\nturn R 0 45 0\nframes 1");
        Find("Player").transform.localScale = new Vector3(3, 3, 3);
        Run("frames 1");
        var selector = Find("Selector").transform;
        Near(Find("HandR").transform.position, selector.position);
        Near(45, selector.eulerAngles.y);
        Near(new Vector3(3, 3, 3), selector.localScale);
    }

    [Fact]
    public void EveryToolGoesBackUnderPlayerWhenLetGo()
    {
        Run("frames 1");
        foreach (string tool in new[] { "SetParent", "CtrlPlayerPos", "CtrlPlayerHeight", "CtrlPlayerAngle", "CtrlPlayerScale", "Exit", "Hide" })
        {
            Run("grab L " + tool + "\nframes 1\nmove L 0 3 0");
            // While grabbed, each tool hangs under the left hand; dropping it returns it to
            // Player.
            Assert.Equal("HandL", Find(tool).transform.parent.name);
            Run("drop L\nframes 1");
            Assert.Equal("Player", Find(tool).transform.parent.name);
        }
    }
}
