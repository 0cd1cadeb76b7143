namespace Cocktail.ViewModel.LayoutEditor;

/// <summary>
/// The table of the strings the obfuscator moved out of WarpManipulatorViewModel, by id.
/// </summary>
internal static class co
{
  private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
  {
    { 1382814949, "DesignValue" },
    { 1382830870, "Left" },
    { 1382830873, "Top" },
    { 1382831395, "Y" },
    { 1382831419, "X" },
    { 1382833332, "Rotation" },
    { 1382847724, "SculptTool" },
    { 1382850589, "ControlPoints" },
    { 1382854740, "DownX" },
    { 1382854744, "DownY" },
    { 1382854818, "UpY" },
    { 1382854840, "UpX" },
    { 1382854995, "Points" },
    { 1382855055, "SmoothHorizontal" },
    { 1382855078, "SmoothVertical" },
    { 1382855767, "OutX" },
    { 1382855770, "OutY" },
    { 1382855853, "InY" },
    { 1382855867, "InX" },
    { 1382855918, "SculptMode" },
  };

  public static string zv(int id)
  {
    return strings[id];
  }
}
