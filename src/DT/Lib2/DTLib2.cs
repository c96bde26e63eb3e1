namespace GALRALIX.DT.Lib2
{
  /// <summary>
  /// 第三版修正库
  /// </summary>
  public class DTLib2
  {
  }
}
