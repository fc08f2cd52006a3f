/*
 * Exercises the studio undo stack on its own. Each test creates only the objects it needs,
 * registers name-change command states on clips, and checks what undo and redo do. The engine loop
 * is shut down in finally so the next test starts clean even after a failed assert.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class UndoTests
{
    [Fact]
    public void ACollapsedGroupUndoesAndRedoesAsOneStep()
    {
        new GameObject("Events").AddComponent<EventsManager>();
        new GameObject("Modes").AddComponent<JalveVio.Bottango.UI.EventsDispatcherManager>();
        StudioUndo undo = new GameObject("Undo").AddComponent<StudioUndo>();
        try
        {
            BotAnimationClip clip = new BotAnimationClip(30, 90, "Wave");
            BotAnimationClip other = new BotAnimationClip(30, 90, "Walk");
            // States registered between begin and end collapse into one entry, so a single Undo
            // reverts both names.
            undo.BeginCommandCollapse("Rename both");
            undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Wave", "Nod", clip));
            undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Walk", "Run", other));
            undo.EndCommandCollapse();
            // The names are set only after registering, because the command states carry the old
            // and new values themselves.
            clip.name = "Nod";
            other.name = "Run";

            Assert.True(undo.UndoAvailable);
            undo.Undo();
            Assert.Equal(new[] { "Wave", "Walk" }, new[] { clip.name, other.name });
            // The collapsed pair was the only entry, so nothing is left to undo.
            Assert.False(undo.UndoAvailable);
            undo.Redo();
            Assert.Equal(new[] { "Nod", "Run" }, new[] { clip.name, other.name });
        }
        finally
        {
            EngineLoop.Shutdown();
        }
    }

    [Fact]
    public void ACommandThatChangesNothingIsNotRecorded()
    {
        new GameObject("Events").AddComponent<EventsManager>();
        StudioUndo undo = new GameObject("Undo").AddComponent<StudioUndo>();
        try
        {
            // The old and new names are equal, so the state is dropped and undo stays unavailable.
            undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Wave", "Wave", new BotAnimationClip(30, 90, "Wave")));
            Assert.False(undo.UndoAvailable);
        }
        finally
        {
            EngineLoop.Shutdown();
        }
    }
}
