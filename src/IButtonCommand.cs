/*
 * Button-backed command: adds an enabled flag and a caption to IBaseCommand.Execute.
 */
using UnityEngine;

public interface IButtonCommand : IBaseCommand
{
    bool IsEnabled { get; }
    string ButtonCaption { get; }
}
