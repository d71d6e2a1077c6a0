/*
 * A plain field holder that pairs an EditorTutorialTool and an EditorTutorialAction with two
 * ArtefactType values and two integers.
 */
using UnityEngine;

public class TutorialToolData
{
    public EditorTutorialTool tool;
    public EditorTutorialAction action;
    public ArtefactType monster;
    public ArtefactType artefact;
    public int color;
    public int colorNum;
}
