/*
 * Channel list subtype that carries two settings tables alongside its channels. FromChannelList
 * converts a plain DTChannelList in three cases. Null gives null. An existing DTnChannelList comes
 * back as the same instance, with its settings unchanged and ch_settings ignored. Any other list
 * has its items added one by one, in order, to a new instance whose ChSettings is ch_settings and
 * whose ChsConfig stays null.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Utils.TL;
using GALRALIX.DT.Lib2.SP;
using GALRALIX.Proc1;
using GALRALIX.Proc1.Utils.TL.TD;
using GALRALIX.DT.Proc.Neuro.SP;
using GALRALIX.Proc1.Math;

namespace GALRALIX.DT.Proc.Neuro
{
  public class DTnChannelList : DTChannelList
  {
    /// <summary>
    /// 加载过数据的记录
    /// </summary>
    public DSHashtable ChSettings
    {
      get;
      set;
    }

    /// <summary>
    /// 通道配置记录.
    /// </summary>
    public DSHashtable ChsConfig
    {
      get;
      set;
    }

    /// <summary>
    /// 转换.
    /// </summary>
    /// <param name="channel_list"></param>
    /// <param name="ch_settings"></param>
    /// <returns></returns>
    static public DTnChannelList FromChannelList(
     GALRALIX.DT.Lib1.DO.Signal.DTChannelList channel_list
      , DSHashtable ch_settings
      )
    {
      if (channel_list == null)
      {
        return null;
      }
      if (channel_list is DTnChannelList)
      {
        return (DTnChannelList)channel_list;
      }
      DTnChannelList oret = new DTnChannelList();
      for (int i = 0; i < channel_list.Count; i++)
      {
        oret.Add(channel_list[i]);
      }
      oret.ChSettings = ch_settings;
      return oret;
    }
  }
}
