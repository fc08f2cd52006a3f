using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class UndoTests
{
    [Fact]
    public void ACollapsedGroupUndoesBackToFrontAndRedoesInOrder()
    {
        new GameObject("Events").AddComponent<EventsManager>();
        new GameObject("Modes").AddComponent<JalveVio.Bottango.UI.EventsDispatcherManager>();
        StudioUndo undo = new GameObject("Undo").AddComponent<StudioUndo>();
        try
        {
            BotAnimationClip clip = new BotAnimationClip(30, 90, "Wave");
            undo.BeginCommandCollapse("Rename twice");
            undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Wave", "Nod", clip));
            undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Nod", "Shake", clip));
            undo.EndCommandCollapse();
            clip.name = "Shake";

            Assert.True(undo.UndoAvailable);
            undo.Undo();
            Assert.Equal("Wave", clip.name);
            Assert.True(undo.RedoAvailable);
            undo.Redo();
            Assert.Equal("Shake", clip.name);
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
            undo.RegisterCommandState(new AnimationClipNameChangedCommandState("Wave", "Wave", new BotAnimationClip(30, 90, "Wave")));
            Assert.False(undo.UndoAvailable);
        }
        finally
        {
            EngineLoop.Shutdown();
        }
    }
}
