/*
 * Builds and keeps the in-memory model of a connected audio device, and turns it into queues of
 * command packets for reading or writing the device. InlitDevMess creates a DevMess with one entry
 * per output from a DeviceDt row. The Get/Set queue builders, the preset snapshot and restore
 * methods and SetMixDefault all read or change the shared CSysMess.Dm, so that model must be set
 * before any of them is called. DeviceDt must be loaded before the device-row lookups, and
 * CSysMess.TextDt and SysLang before GetText. The same applies to SetOutName, which builds
 * localized output labels from that text table. The rest are delay-unit conversions, bit-array
 * helpers and page helpers: view switching, BLE rescanning and the Android window flag.
 */
using Android.Views;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.Json;
using SgDev;
using System.Linq;
using NorviTix.Views;
using Application = Microsoft.Maui.Controls.Application;
using Page = Microsoft.Maui.Controls.Page;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using static System.Net.Mime.MediaTypeNames;
using System.Diagnostics.Metrics;
using System.IO.Pipes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace NorviTix
{
    public static class AppCommon
    {
        /// <summary>
        /// ShowView calls SetTitel on this page, so it must be assigned before any view is shown.
        /// </summary>
        public static MainPage MainPage { get; set; } = null;
        public static float NewX { get; set; } = 0;
        public static float NewY { get; set; } = 0;
        /// <summary>
        /// FindOtherChannel returns an empty string while this is false, so no paired left/right
        /// channel is reported.
        /// </summary>
        public static bool LrLink { set; get; } = false;
        /// <summary>
        /// Output table with one row per channel. FindOtherChannel and RefreshOutMode select its
        /// rows by chn, read or write the Site, Side and spk columns, and write the text column.
        /// </summary>
        public static DataTable OutSetDt { get; set; } = null;
        /// <summary>
        /// Per-model table selected by its proid column. Its comma-separated columns supply the
        /// defaults for InlitDevMess, and its innum, outnum and inputs columns size and fill the
        /// mixer.
        /// </summary>
        public static DataTable DeviceDt { get; set; } = null;
        public static DataTable SpkSetDt { get; set; } = null;
        public static DevPreset? TempPreset { set; get; } = null;
        public static DevPreset? Preset { set; get; } = null;
        public static McuPreset McuPreset { set; get; } = null;
        public static McuPreset TempMcu { set; get; } = null;
        /// <summary>
        /// Builds a default device model for one product id from its DeviceDt row, or returns null
        /// if no row matches or any parse fails. Every per-output dictionary is keyed
        /// "Out0".."Out{outnum-1}". The mixer is keyed first by output and then by
        /// "In0".."In{innum-1}". EqList is keyed by the names listed in the eqch column. Other
        /// methods here read EqList["In"] and parse the other keys as "OutN", so eqch is expected
        /// to hold those names.
        /// </summary>
        public static DevMess InlitDevMess(ushort proId)
        {
            try
            {
                // The product id is compared as quoted text against proid; only the first matching
                // row is used.
                DataRow[] dr = DeviceDt.Select("proid='" + proId.ToString() + "'");
                if (dr.Length == 0)
                    return null;
                int outNum = int.Parse(dr[0]["outnum"].ToString());
                DevMess dm = new DevMess();
                dm.ChGainList = new Dictionary<string, P_Gain>();
                dm.DelayList = new Dictionary<string, P_Delay>();
                dm.DevInfo = new M_Info();
                dm.DevPw = new M_Pw();
                dm.HpList = new Dictionary<string, P_Hlp>();
                dm.LpList = new Dictionary<string, P_Hlp>();
                dm.MainGain = new M_Gain();
                dm.MixList = new Dictionary<string, Dictionary<string, P_Mix>>();
                dm.OutModeList = new Dictionary<string, P_OutMode>();
                dm.PstInfo = new P_Info();
                dm.EqList = new Dictionary<string, Dictionary<int, P_Eq>>();
                // Both preset arrays are sized by P_Info.Valids, while the loop below writes 16
                // names. Valids must therefore have at least 16 entries, or the index exception is
                // caught and null is returned.
                dm.PstNames = new string[dm.PstInfo.Valids.Length];
                dm.PstPws = new string[dm.PstInfo.Valids.Length];
                dm.LmtStaList = new Dictionary<string, M_State>();
                dm.LimitList = new Dictionary<string, P_Limit>();
                dm.Vol = new M_Vol();
                // Each of these columns holds one comma-separated value per output, read by
                // position. For example, with outnum 2 and hfc "80,100", Out0 gets a high-pass Fc
                // of 80 and Out1 gets 100. A list shorter than outnum throws and makes the method
                // return null.
                String[] hfc = dr[0]["hfc"].ToString().Split(',');
                String[] hbp = dr[0]["hbp"].ToString().Split(',');
                String[] htype = dr[0]["htype"].ToString().Split(',');
                String[] lfc = dr[0]["lfc"].ToString().Split(',');
                String[] lbp = dr[0]["lbp"].ToString().Split(',');
                String[] ltype = dr[0]["ltype"].ToString().Split(',');
                String[] ngthd = dr[0]["ngthd"].ToString().Split(',');
                String[] site = dr[0]["site"].ToString().Split(',');
                String[] side = dr[0]["side"].ToString().Split(',');
                String[] spk = dr[0]["spk"].ToString().Split(',');
                String[] eqch = dr[0]["eqch"].ToString().Split(',');
                String[] eqfc = dr[0]["eqfc"].ToString().Split(',');
                string eqq = dr[0]["eqq"].ToString();
                String[] eqcount = dr[0]["eqcount"].ToString().Split(',');
                String thd = dr[0]["thd"].ToString();
                string atk = dr[0]["atk"].ToString();
                string rel = dr[0]["rel"].ToString();
                for (int k = 0; k < outNum; k++)
                {
                    String chid = "Out" + k.ToString();
                    P_Gain pg = new P_Gain();
                    dm.ChGainList.Add(chid, pg);
                    P_Delay pd = new P_Delay();
                    dm.DelayList.Add(chid, pd);
                    P_Hlp ph = new P_Hlp();
                    ph.Bypass = Convert.ToByte(hbp[k]);
                    ph.Fc = Convert.ToUInt16(hfc[k]);
                    ph.Type = Convert.ToByte(htype[k]);
                    dm.HpList.Add(chid, ph);
                    P_Hlp pl = new P_Hlp();
                    pl.Bypass = Convert.ToByte(lbp[k]);
                    pl.Fc = Convert.ToUInt16(lfc[k]);
                    pl.Type = Convert.ToByte(ltype[k]);
                    dm.LpList.Add(chid, pl);
                    P_OutMode pm = new P_OutMode();
                    pm.Site = Convert.ToByte(site[k]);
                    pm.Side = Convert.ToByte(side[k]);
                    pm.Spk = Convert.ToByte(spk[k]);
                    dm.OutModeList.Add(chid, pm);
                    P_Limit plt = new P_Limit();
                    // Attack, threshold and release come from single values, so every output
                    // starts with the same limiter settings.
                    plt.Attack = Convert.ToInt16(atk);
                    plt.Thrd = Convert.ToInt16(thd);
                    plt.Release = Convert.ToInt16(rel);
                    dm.LimitList.Add(chid, plt);
                    M_State mstate = new M_State();
                    dm.LmtStaList.Add(chid, mstate);
                }
                // Builds eqcount[i] bands for the channel named eqch[i]; eqch and eqcount must
                // have matching positions.
                for (int i = 0; i < eqch.Length; i++)
                {
                    Dictionary<int, P_Eq> chls = new Dictionary<int, P_Eq>();
                    int count = Convert.ToInt32(eqcount[i]);
                    for (int j = 0; j < count; j++)
                    {
                        P_Eq eq = new P_Eq();
                        // The band index j picks the frequency, so band j gets eqfc[j] on every
                        // channel. All bands share the single eqq value and start with type 0 and
                        // bypass 0.
                        eq.Fc = Convert.ToUInt16(eqfc[j]);
                        eq.Q = Convert.ToInt16(eqq);
                        eq.Type = 0;
                        eq.Bypass = 0;
                        chls.Add(j, eq);
                    }
                    dm.EqList.Add(eqch[i], chls);
                }
                int innum = int.Parse(dr[0]["innum"].ToString());
                // Each output gets one mixer entry per input, for an outnum × innum matrix of
                // fresh P_Mix objects.
                for (int j = 0; j < outNum; j++)
                {
                    String ch = "Out" + j.ToString();
                    Dictionary<string, P_Mix> m = new Dictionary<string, P_Mix>();
                    for (int k = 0; k < innum; k++)
                    {
                        String inid = "In" + k.ToString();
                        P_Mix mix = new P_Mix();
                        m.Add(inid, mix);
                    }
                    dm.MixList.Add(ch, m);
                }
                dm.DevName = dr[0]["devname"].ToString();
                dm.DevUnit = dr[0]["unit"].ToString();
                // Slots 0 and 1 are named by their number, and slot k ≥ 2 becomes "Preset {k-1}".
                // So slot 2 is "Preset 1" and slot 15 is "Preset 14".
                for (int k = 0; k < 16; k++)
                {
                    if (k <= 1)
                        dm.PstNames[k] = k.ToString();
                    else
                        dm.PstNames[k] = "Preset " + (k - 1).ToString();
                }
                // Only the first password slot is set here; the others keep the array's default
                // null.
                dm.PstPws[0] = "";
                return dm;
            }
            catch (Exception ex)
            {
                // Any missing column, bad number or short list ends up here, and the caller just
                // sees null.
                return null;
            }
        }
        /// <summary>
        /// Returns the read requests for the whole device as a queue of packets for preset pindex.
        /// The order is preset info, PwGet, delay, each output EQ, input EQ, gain, high-pass,
        /// low-pass, master volume, mixer and limiter. Counts come from the current CSysMess.Dm
        /// dictionaries and are cast to byte.
        /// </summary>
        public static Queue<byte[]> GetDevAllData(byte pindex)
        {
            Queue<byte[]> dr = new Queue<byte[]>();
            byte[] proPack = null;
            // Each AmFunBuild call replaces proPack through ref, and the packet is enqueued right
            // after, before the next call overwrites the variable.
            AmFunBuild.PstInfoGet(CSysMess.Dm.DevInfo.ProId, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.PwGet(CSysMess.Dm.DevInfo.ProId, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChDelayMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.DelayList.Keys.Count,false, ref proPack);
            dr.Enqueue(proPack);
            // Input EQ is skipped here and sent after the loop, so every output EQ request comes
            // before the input EQ request.
            foreach (String chn in CSysMess.Dm.EqList.Keys)
            {
                if (chn == "In")
                {
                    continue;
                }
                // Strips "Out" to get the channel number, so "Out3" gives 3. Any EqList key other
                // than "In" that is not "Out" plus a number makes byte.Parse throw.
                byte ch = byte.Parse(chn.Replace("Out", ""));
                AmFunBuild.ChEqMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, ch, (byte)CSysMess.Dm.EqList[chn].Count,false, ref proPack);
                dr.Enqueue(proPack);
            }
            // EqList must contain an "In" key, or this lookup throws KeyNotFoundException.
            AmFunBuild.InEqMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, 0, (byte)CSysMess.Dm.EqList["In"].Count, false, ref proPack);
            dr.Enqueue(proPack);

            AmFunBuild.ChGainMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.ChGainList.Keys.Count, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChHpMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.HpList.Keys.Count, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChLpMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.LpList.Keys.Count, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.MasterVolGet(CSysMess.Dm.DevInfo.ProId,false,  ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.MixMultiGet(CSysMess.Dm.DevInfo.ProId, (byte)CSysMess.Dm.MixList.Keys.Count, false, ref proPack);
            dr.Enqueue(proPack);
            ////limit
            AmFunBuild.LimitMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.LimitList.Count, false, ref proPack);
            dr.Enqueue(proPack);


            return dr;
        }
        /// <summary>
        /// Write counterpart of GetDevAllData: one packet per parameter group, taken from
        /// CSysMess.Dm. The device-wide PwSet, master volume and mixer go first, and the per-preset
        /// groups follow for preset pindex.
        /// </summary>
        public static Queue<byte[]> SetDevAllData(byte pindex)
        {
            Queue<byte[]> dr = new Queue<byte[]>();
            byte[] proPack = null;

            // This PwSet overload takes the device-level DevPw. The per-preset password is sent
            // with a different overload at the end.
            AmFunBuild.PwSet(CSysMess.Dm.DevInfo.ProId, CSysMess.Dm.DevPw, false, ref proPack);
            dr.Enqueue(proPack);

            AmFunBuild.MasterVolSet(CSysMess.Dm.DevInfo.ProId, CSysMess.Dm.MainGain, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.MixMultiSet(CSysMess.Dm.DevInfo.ProId, CSysMess.Dm.MixList, false, ref proPack);
            dr.Enqueue(proPack);

            AmFunBuild.ChDelayMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.DelayList, false, ref proPack);
            dr.Enqueue(proPack);

            foreach (String chn in CSysMess.Dm.EqList.Keys)
            {
                if (chn == "In")
                {
                    continue;
                }
                byte ch = byte.Parse(chn.Replace("Out", ""));
                AmFunBuild.ChEqMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, ch, CSysMess.Dm.EqList[chn],false, ref proPack);
                dr.Enqueue(proPack);
            }
            AmFunBuild.InEqMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, 0, CSysMess.Dm.EqList["In"], false, ref proPack);
            dr.Enqueue(proPack);

            AmFunBuild.ChGainMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.ChGainList ,false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChHpMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.HpList, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChLpMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.LpList, false, ref proPack);
            dr.Enqueue(proPack);

            ////limit
            AmFunBuild.LimitMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.LimitList, false, ref proPack);
            dr.Enqueue(proPack);

            // pindex also indexes PstPws, so it must be below that array's length.
            AmFunBuild.PwSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.PstPws[pindex], false, ref proPack);
            dr.Enqueue(proPack);

            return dr;
        }

        /// <summary>
        /// Writes only the per-preset parameters: delay, output and input EQ, gains, crossovers,
        /// limiter and preset password. The master volume and mixer are left out.
        /// </summary>
        public static Queue<byte[]> SetDevPresetData(byte pindex)
        {
            Queue<byte[]> dr = new Queue<byte[]>();
            byte[] proPack = null;
            AmFunBuild.ChDelayMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.DelayList, false, ref proPack);
            dr.Enqueue(proPack);

            // Same output-then-input EQ order as the full write, so the device sees one packet per
            // output channel and then one for the input.
            foreach (String chn in CSysMess.Dm.EqList.Keys)
            {
                if (chn == "In")
                {
                    continue;
                }
                byte ch = byte.Parse(chn.Replace("Out", ""));
                AmFunBuild.ChEqMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, ch, CSysMess.Dm.EqList[chn],false, ref proPack);
                dr.Enqueue(proPack);
            }
            AmFunBuild.InEqMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, 0, CSysMess.Dm.EqList["In"], false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChGainMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.ChGainList ,false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChHpMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.HpList, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChLpMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.LpList, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.LimitMultiSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.LimitList , false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.PwSet(CSysMess.Dm.DevInfo.ProId, pindex, CSysMess.Dm.PstPws[pindex], false, ref proPack);
            dr.Enqueue(proPack);

            return dr;
        }
        /// <summary>
        /// Reads back the same per-preset set that SetDevPresetData writes.
        /// </summary>
        public static Queue<byte[]> GetDevPresetData(byte pindex)
        {
            Queue<byte[]> dr = new Queue<byte[]>();
            byte[] proPack = null;
            AmFunBuild.ChDelayMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.DelayList.Keys.Count,false, ref proPack);
            dr.Enqueue(proPack);

            foreach (String chn in CSysMess.Dm.EqList.Keys)
            {
                if (chn == "In")
                {
                    continue;
                }
                byte ch = byte.Parse(chn.Replace("Out", ""));
                AmFunBuild.ChEqMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, ch, (byte)CSysMess.Dm.EqList[chn].Count ,false, ref proPack);
                dr.Enqueue(proPack);
            }
            AmFunBuild.InEqMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, 0, (byte)CSysMess.Dm.EqList["In"].Count, false, ref proPack);
            dr.Enqueue(proPack);

            AmFunBuild.ChGainMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.ChGainList.Keys.Count,false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChHpMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.HpList.Keys.Count, false, ref proPack);
            dr.Enqueue(proPack);
            AmFunBuild.ChLpMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.LpList.Keys.Count, false, ref proPack);
            dr.Enqueue(proPack);
            // The limiter count is taken from OutModeList here. For a model built by InlitDevMess
            // this equals the LimitList count, since both get one entry per output.
            AmFunBuild.LimitMultiGet(CSysMess.Dm.DevInfo.ProId, pindex, (byte)CSysMess.Dm.OutModeList.Keys.Count ,false, ref proPack);
            dr.Enqueue(proPack);
            // This PwGet overload takes pindex and asks for that preset's password slot, not the
            // device-level one read by GetDevAllData.
            AmFunBuild.PwGet(CSysMess.Dm.DevInfo.ProId, pindex, false, ref proPack);
            dr.Enqueue(proPack);

            return dr;
        }

        /// <summary>
        /// 系统设置电平
        /// </summary>
        /// <param name="chn"></param>
        /// <returns></returns>
        public static byte[] SetMixDefault(string chn)
        {
            // Resets the mixer row of output chn to the default routing for its Site/Side and
            // returns the one MixSet packet, or null if the model's product is not in DeviceDt.
            // The inputs column is "key:names|key:names". Each names part is a comma list of mixer
            // input keys: two names, or four where the second pair is used for Site 1.
            byte[] proPack = null;
            byte ch = byte.Parse(chn.Replace("Out", ""));
            Dictionary<String, Byte> lv = new Dictionary<string, byte>();

            // Product ids are compared as quoted text, so the model's ProId must match a proid row
            // exactly.
            DataRow[] rows = DeviceDt.Select("proid='" + CSysMess.Dm.DevInfo.ProId.ToString() + "'");
            if (rows.Length == 0)
                return proPack;
            // For example, "0:In0,In1|1:In2,In3" gives inList {0:"In0,In1", 1:"In2,In3"}. A
            // repeated key before the colon makes Dictionary.Add throw.
            string[] inputs = rows[0]["inputs"].ToString().Split('|');
            Dictionary<byte, string> inList = new Dictionary<byte, string>();
            foreach (string input in inputs)
            {
                string[] iv = input.Split(':');
                inList.Add(Convert.ToByte(iv[0]), iv[1]);
            }
            // For Site 0, Side 1 routes each input group's first name at 100 and Side 2 its second
            // name. With the example above, Side 1 yields {In0:100, In2:100}.
            if (CSysMess.Dm.OutModeList[chn].Site == 0)//ms_std
            {
                if (CSysMess.Dm.OutModeList[chn].Side == 1)
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        lv.Add(vs[0], 100);
                    }
                }
                else if (CSysMess.Dm.OutModeList[chn].Side == 2)//ms r
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        lv.Add(vs[1], 100);
                    }
                }
            }
            else if (CSysMess.Dm.OutModeList[chn].Site == 1)
            {
                //all
                if (CSysMess.Dm.OutModeList[chn].Side == 1)//all l
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        if(vs.Length >= 4)
                             lv.Add(vs[2], 100);     
                        else
                            lv.Add(vs[0], 100);
                    }

                }
                else if (CSysMess.Dm.OutModeList[chn].Side == 2)//all  r
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        if (vs.Length >= 4)
                             lv.Add(vs[3], 100);
                        else
                            lv.Add(vs[1], 100);

                    }
                }
            }
            else if (CSysMess.Dm.OutModeList[chn].Site == 2)
            {
                // Site 2 feeds both names of every group at 50 each, so with the example the
                // output gets In0, In1, In2 and In3 at 50. A name repeated across groups makes
                // lv.Add throw.
                foreach (byte key in inList.Keys)
                {
                    String[] vs = inList[key].Split(',');
                    lv.Add(vs[0], 50);
                    lv.Add(vs[1], 50);
                }
            }
            else if (CSysMess.Dm.OutModeList[chn].Site == 3)
            {
                if (CSysMess.Dm.OutModeList[chn].Side == 1)//ct l
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        lv.Add(vs[0], 100);
                    }

                }
                else if (CSysMess.Dm.OutModeList[chn].Side == 2)//ct r
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        lv.Add(vs[1], 100);
                    }
                }
                else if (CSysMess.Dm.OutModeList[chn].Side == 3)// ct l r
                {
                    foreach (byte key in inList.Keys)
                    {
                        String[] vs = inList[key].Split(',');
                        lv.Add(vs[0], 100);
                        lv.Add(vs[1], 100);
                    }
                }
            }



            // Every input of this output is set to 0 first and then only the names chosen above
            // are raised. A Site/Side pair not handled above leaves lv empty and mutes the whole
            // row. These changes are made to CSysMess.Dm in place, before the packet is built.
            foreach (String key in CSysMess.Dm.MixList[chn].Keys)
            {
                CSysMess.Dm.MixList[chn][key].Gain = 0;
                if (lv.ContainsKey(key))
                {
                    CSysMess.Dm.MixList[chn][key].Gain = lv[key];
                }
            }
            // MixSet is built from the already updated row, so the packet and the in-memory model
            // agree.
            AmFunBuild.MixSet(CSysMess.Dm.DevInfo.ProId, ch, CSysMess.Dm.MixList[chn], false, ref proPack);
            return proPack;



        }

        /// <summary>
        /// Takes a detached copy of the master gain and the full mixer matrix. Later edits to
        /// CSysMess.Dm do not change the snapshot. The model's product must exist in DeviceDt,
        /// since rows[0] is read without a check.
        /// </summary>
        public static McuPreset BuildMcuPreset()
        {
            DataRow[] rows = DeviceDt.Select("proid='" + CSysMess.Dm.DevInfo.ProId.ToString() + "'");
            int innum = int.Parse(rows[0]["innum"].ToString());
            McuPreset preset = new McuPreset();
            preset.MainGain = CSysMess.Dm.MainGain.Copy();
            // MixerList[i][j] holds the mixer entry for "Out{i}" and "In{j}", so output and input
            // names must run from 0 without gaps.
            preset.MixerList = new P_Mix[CSysMess.Dm.MixList.Keys.Count][];
            for (byte i = 0; i < CSysMess.Dm.MixList.Keys.Count; i++)
            {
                preset.MixerList[i] = new P_Mix[innum];
                for (byte j = 0; j < innum; j++)
                {
                    preset.MixerList[i][j] = CSysMess.Dm.MixList["Out" + i.ToString()]["In" + j.ToString()].Copy();
                }
            }


            return preset;
        }
        /// <summary>
        /// Snapshots the per-preset parameters of CSysMess.Dm into arrays of copies, leaving out
        /// master gain and mixer. Per-channel arrays follow each dictionary's key enumeration
        /// order, and TbCurrPreset reads them back by position, so both must see the keys in the
        /// same order.
        /// </summary>
        public static DevPreset BuildPreset()
        {
            DevPreset preset = new DevPreset();
            preset.ChGainList = new P_Gain[CSysMess.Dm.ChGainList.Keys.Count];
            preset.DelayList = new P_Delay[CSysMess.Dm.DelayList.Keys.Count];
            preset.DevNmae = CSysMess.Dm.DevName;
            preset.HpList = new P_Hlp[CSysMess.Dm.HpList.Keys.Count];
            preset.LpList = new P_Hlp[CSysMess.Dm.LpList.Keys.Count];
            preset.EqList = new P_Eq[CSysMess.Dm.EqList.Keys.Count][];
            preset.Proid = CSysMess.Dm.DevInfo.ProId.ToString();
            preset.Unit = CSysMess.Dm.DevUnit;
            preset.LimitList = new P_Limit[CSysMess.Dm.LimitList.Count];
            // One index is shared and reset before each dictionary, so every array is filled from
            // position 0.
            int i = 0;
            foreach (string key in CSysMess.Dm.ChGainList.Keys)
            {
                preset.ChGainList[i] = CSysMess.Dm.ChGainList[key].Copy();
                i++;
            }
            i = 0;
            foreach (string key in CSysMess.Dm.DelayList.Keys)
            {
                preset.DelayList[i] = CSysMess.Dm.DelayList[key].Copy();
                i++;
            }
            i = 0;
            foreach (string key in CSysMess.Dm.HpList.Keys)
            {
                preset.HpList[i] = CSysMess.Dm.HpList[key].Copy();
                i++;
            }
            i = 0;
            foreach (string key in CSysMess.Dm.LpList.Keys)
            {
                preset.LpList[i] = CSysMess.Dm.LpList[key].Copy();
                i++;
            }
            // The EQ array is laid out by position: slot 0 is the input EQ and slot k+1 is
            // "Out{k}".
            preset.EqList[0] = new P_Eq[CSysMess.Dm.EqList["In"].Keys.Count];
            for (byte j = 0; j < CSysMess.Dm.EqList["In"].Keys.Count; j++)
            {
                preset.EqList[0][j] = CSysMess.Dm.EqList["In"][j].Copy();
            }
            
            // Counts output EQ lists as the total keys minus the "In" entry. For example, with
            // "In", "Out0" and "Out1" it fills slots 1 and 2. The output keys must therefore be
            // Out0..Out{n-1} with no gaps.
            for (uint k = 0; k < CSysMess.Dm.EqList.Keys.Count-1; k++)
            {

                preset.EqList[k+1] = new P_Eq[CSysMess.Dm.EqList["Out"+ k.ToString()].Keys.Count];
                for (uint j = 0; j < CSysMess.Dm.EqList["Out" + k.ToString()].Keys.Count; j++)
                {
                    preset.EqList[k + 1][j] = CSysMess.Dm.EqList["Out" + k.ToString()][(int) j].Copy();
                }
            }

            i = 0;
            foreach (string key in CSysMess.Dm.LimitList.Keys)
            {
                preset.LimitList[i] = CSysMess.Dm.LimitList[key].Copy();
                i++;
            }


            return preset;
        }
        /// <summary>
        /// Restores a DevPreset snapshot into CSysMess.Dm, replacing each entry with a copy so the
        /// snapshot stays unchanged. Every per-channel list is written in ChGainList key order.
        /// Each array in arc must be at least as long as that key list, and EqList needs an entry
        /// under every one of those keys.
        /// </summary>
        public static void TbCurrPreset(DevPreset arc)
        {
            int i = 0;
            // Takes a fixed copy of the channel keys. The same order is used for every list below,
            // including the output EQ keys.
            String[] channels = CSysMess.Dm.ChGainList.Keys.ToArray();
            foreach (string key in channels)
            {
                CSysMess.Dm.ChGainList[key] = arc.ChGainList[i].Copy();
                i++;
            }
            i = 0;
            foreach (string key in channels)
            {
                CSysMess.Dm.DelayList[key] = arc.DelayList[i].Copy();
                i++;
            }
            i = 0;
            foreach (string key in channels)
            {
                CSysMess.Dm.HpList[key] = arc.HpList[i].Copy();
                i++;
            }
            i = 0;
            foreach (string key in channels)
            {
                CSysMess.Dm.LpList[key] = arc.LpList[i].Copy();
                i++;
            }
            i = 0;
            foreach (string key in channels)
            {
                CSysMess.Dm.LimitList[key] = arc.LimitList[i].Copy();
                i++;
            }

            // Input EQ comes from slot 0, matching the layout written by BuildPreset.
            for (int j = 0; j < CSysMess.Dm.EqList["In"].Count; j++)
            {
                CSysMess.Dm.EqList["In"][j] = arc.EqList[0][j].Copy();
            }
            i=0;
            // The channel's position i maps to EQ slot i+1, because slot 0 holds the input EQ.
            foreach (string key in channels)
            {
               
                for (int j = 0; j < CSysMess.Dm.EqList[key].Keys.Count; j++)
                {
                    CSysMess.Dm.EqList[key][j] = arc.EqList[i+1][j].Copy();
                }
                i++;
            }
        }
        /// <summary>
        /// Restores master gain and the mixer matrix from an McuPreset. The matrix size is taken
        /// from the DeviceDt row of the current model. arc.MixerList must therefore have at least
        /// outnum rows of innum entries, or the index throws.
        /// </summary>
        public static void TbCurrMcuPreset(McuPreset arc)
        {
            CSysMess.Dm.MainGain=arc.MainGain.Copy();
            DataRow[] rows = DeviceDt.Select("proid='" + CSysMess.Dm.DevInfo.ProId.ToString() + "'");
            int innum = int.Parse(rows[0]["innum"].ToString());
            int outNum = int.Parse(rows[0]["outnum"].ToString());
            for (byte i = 0; i < outNum; i++)
            {
                for (byte j = 0; j < innum; j++)
                {
                    CSysMess.Dm.MixList["Out" + i.ToString()]["In" + j.ToString()] = arc.MixerList[i][j].Copy();
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted DataTable.Select literal;
        /// for example, a'b becomes a''b. Null stays null, which concatenates as empty text.
        /// </summary>
        private static String FilterValue(String value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// With LrLink on, finds the output that pairs with schn: same site and spk, opposite side.
        /// It returns that channel's chn, or "" when there is no row, no pair, spk is 255 or side
        /// is 3.
        /// </summary>
        public static String FindOtherChannel(String schn)
        {
            String str = "";
            if (!LrLink)
                return str;
            DataRow[] dr = OutSetDt.Select("chn='" + FilterValue(schn) + "'");
            if (dr.Length == 0)
                return str;
            byte site = 0;
            byte side = 0;
            byte spk = 0;
            site= Convert.ToByte(dr[0]["Site"]);
            side = Convert.ToByte(dr[0]["Side"]);
            spk = Convert.ToByte(dr[0]["spk"]);
            if (spk == 255)
                return str;
            // Side 1 maps to 2, and every other side (2, or 0) maps to 1. For example, a channel
            // with site 0, side 1 and spk 2 is paired with the row having site 0, side 2 and spk
            // 2.
            byte otherside = 1;
            if (side == 3)
                return str;
            if (side == 1)
                otherside = 2;
            // Only the first matching row is returned if several outputs share the same site, side
            // and spk.
            DataRow[] drs = OutSetDt.Select("site='" + site.ToString() + "' and side='" + otherside.ToString() + "' and spk='" + spk.ToString() + "'");
            if (drs.Length == 0)
                return str;
            else
           {
                str = drs[0]["chn"].ToString();
           }
            return str;
        }
        /// <summary>
        /// Copies the mode of each "Out" entry in the model into its OutSetDt row and refreshes the
        /// row's display text. The method does nothing if OutSetDt is null. Every such key must
        /// have a row, since rows[0] is read unchecked.
        /// </summary>
        public static void RefreshOutMode()
        {
            if (OutSetDt is null)
                return;
            foreach (var key in CSysMess.Dm.OutModeList.Keys)
            {
                if (key.Contains("Out"))
                {
                    DataRow[] rows = OutSetDt.Select("chn='" + FilterValue(key) + "'");
                    // Keeps the table columns in sync with OutModeList, so FindOtherChannel, which
                    // reads the table, sees the current modes.
                    rows[0]["Site"] = CSysMess.Dm.OutModeList[key].Site;
                    rows[0]["Side"] = CSysMess.Dm.OutModeList[key].Side;
                    rows[0]["Spk"] = CSysMess.Dm.OutModeList[key].Spk;
                    // A user-given name wins; otherwise the label is built from Site, Side and Spk
                    // by SetOutName.
                    if(String.IsNullOrEmpty(CSysMess.Dm.OutModeList[key].UsrName))
                        rows[0]["text"]= SetOutName(CSysMess.Dm.OutModeList[key].Site, CSysMess.Dm.OutModeList[key].Side,CSysMess.Dm.OutModeList[key].Spk);
                    else
                        rows[0]["text"]=CSysMess.Dm.OutModeList[key].UsrName;
                }
            }

        }

        /// <summary>
        /// Loads the system settings from Config.ini in the app data folder as JSON and copies
        /// Port, BaudRate and SysLang into CSysMess. If the file is missing, it builds defaults and
        /// saves them. Any exception is caught and ignored, so on failure CSysMess.SystemSet keeps
        /// whatever value it had.
        /// </summary>
        public static void InitiSystemSet()
        {
            try
            {
                String path = Path.Combine(FileSystem.AppDataDirectory, "Config.ini");
                if (File.Exists(path))
                {
                    FileStream fr = new FileStream(path, FileMode.Open, FileAccess.Read);
                    Byte[] bytes = new byte[fr.Length];
                    fr.Read(bytes, 0, (int)fr.Length);
                    fr.Close();
                    // The file's bytes are parsed as UTF-8 JSON into SystemSet despite the .ini
                    // name.
                    CSysMess.SystemSet = JsonSerializer.Deserialize<SystemSet>(bytes);
                    CSysMess.Port = CSysMess.SystemSet.Port;
                    CSysMess.BaudRate = CSysMess.SystemSet.BaudRate;
                    CSysMess.SysLang = CSysMess.SystemSet.SysLang;
                }
                else
                {
                    // In this branch only SysLang is copied into CSysMess; Port and BaudRate are
                    // copied from the file branch alone.
                    CSysMess.SystemSet = new SystemSet();
                    CSysMess.SystemSet.AutoScanDevice = true;
                    CSysMess.SystemSet.AutoSave = false;
                    CSysMess.SystemSet.OpenLastFile = false;
                    CSysMess.SystemSet.BaudRate = 115200;
                    CSysMess.SystemSet.Port = "";
                    CSysMess.SystemSet.AppLanguage = 0;
                    CSysMess.SystemSet.PersonalColor = 0x0C;
                    CSysMess.SystemSet.NetWorkColor = 0;
                    CSysMess.SystemSet.SysLang = "L001";
                    CSysMess.SysLang = CSysMess.SystemSet.SysLang;
                    CSysMess.SystemSet.SendIp = "192.168.10.1";
                    CSysMess.SystemSet.SendPort = 1030;
                    CSysMess.SystemSet.RecPort = 1020;
                    // Saving right away means the next start reads these defaults through the file
                    // branch.
                    CCommon.SaveSystemSet();
                }

            }
            catch(Exception ex) 
            { 

            }
        }
            /// <summary>
            /// Looks up a label in CSysMess.TextDt for the "Control" form, the current SysLang,
            /// this cname and texttype 2. It returns the first row's ctext, or "" if the table is
            /// not loaded or nothing matches.
            /// </summary>
            public static String GetText(String textIndex)
        {
            String str = "";
            if (CSysMess.TextDt == null)
                return str;
            DataRow[] dr = CSysMess.TextDt.Select("frm='Control' and langid='" + FilterValue(CSysMess.SysLang) + "' and cname='" + FilterValue(textIndex) + "' and texttype=2");
            if (dr.Length == 0)
                return str;
            str = dr[0]["ctext"].ToString();
            return str;
        }

        /// <summary>
        /// Same lookup with the form name given and no texttype filter, so rows of any text type
        /// can match.
        /// </summary>
        public static String GetText(String frm, String textIndex)
        {
            String str = "";
            if (CSysMess.TextDt == null)
                return str;
            DataRow[] dr = CSysMess.TextDt.Select("frm='" + FilterValue(frm) + "' and langid='" + FilterValue(CSysMess.SysLang) + "' and cname='" + FilterValue(textIndex) + "'");
            if (dr.Length == 0)
                return str;
            str = dr[0]["ctext"].ToString();
            return str;
        }

        /// <summary>
        /// Builds a label from spk, prefixing a side text only for spk 8 and 9. A space is added
        /// only after a non-empty prefix, and spk values without a case add nothing.
        /// </summary>
        private static String SetName(byte site, byte side, byte spk)
        {
            String str = "";
            if (spk == 8 || spk == 9)
            {
                if (side == 1)
                    str += GetText("C0044");
                else if (side == 2)
                    str += GetText("C0045");
            }
            if (str != "")
                str += " ";
            switch (spk)
            {
                case 1: str += GetText("C0048"); break;
                case 2: str += GetText("C0047"); break;
                case 3: str += GetText("C0050"); break;
                case 4: str += GetText("C0046"); break;
                case 6: str += GetText("C0049"); break;
                case 7: str += GetText("C0051"); break;
                case 8: str += GetText("C0063"); break;
                case 9: str += GetText("C0131"); break;

            }
            return str;
        }
        /// <summary>
        /// Builds an output channel label from localized texts chosen by site, side and spk, with
        /// "/" and "-" as separators. Sites other than 0, 1, 2, 3, 4 and 6 return "". A missing
        /// text entry gives "", which can leave a label empty or starting with a separator.
        /// </summary>
        public static String SetOutName(byte site,byte side,byte spk)
        {  String str = "";
            // spk 255 short-circuits to a single text, whatever the site and side.
            if(spk==255)
            {
                str = GetText("C0093");
                return str;
            }
            // For sites 0 and 1 the label is "site/side-spk". Each separator is added only if
            // something came before it, so a missing site text also drops the "/".
            if(site==0 ||site==1)
            {
                switch (site)
                {
                    case 0:
                        str += GetText("C0041"); break;
                    case 2:
                        str += GetText("C0043"); break;
                    case 1:
                        str +=GetText("C0042"); break;
                }
                if(str!="")
                    str+="/";
                switch(side)
                {
                    case 1: str += GetText("C0044"); break;
                    case 2: str += GetText("C0045"); break;                 
                }
              
                if(str!="")
                   str+="-";
                switch(spk)
                {
                    // spk 0 assigns rather than appends, so it replaces the whole site/side prefix
                    // with one text.
                    case 0: str = GetText("C0053"); break;
                    case 1: str += GetText("C0048"); break;
                    case 2: str += GetText("C0047"); break;
                    case 3: str += GetText("C0050"); break;
                    case 4: str += GetText("C0046"); break;
                    case 5: str += GetText("C0148"); break;
                    case 6: str += GetText("C0049"); break;
                    case 7: str += GetText("C0051"); break;
                    case 8: str += GetText("C0052"); break;
                    case 9: str += GetText("C0131"); break;
                    default:  break;

                }     
               
                
            }
            else if(site==2)
            {
                // For site 2 the "/" and "-" separators are always added, even when side is
                // neither 0 nor 1.
                if (side == 0)
                    str += GetText("C0041");
                else if(side==1)
                    str += GetText("C0042");
                str += "/" + GetText("C0043") + "-";
                switch (spk)
                {
                    case 2: str += GetText("C0047"); break;
                    case 4: str += GetText("C0046"); break;
                   
                }

            }
            else if(site==3 || site==4)
            {
                // Sites 3 and 4 give "side-spk". The "-" is always appended, so a spk other than 8
                // or 9 leaves the label ending in "-".
                if (side == 1)
                    str += GetText("C0044");
                else if (side == 2)
                    str += GetText("C0045");
                else if (side == 3)
                    str += GetText("C0043");
                
                str  +="-";
                switch (spk)
                {
                    case 8: str += GetText("C0052"); break;
                    case 9: str += GetText("C0131"); break;
                    default:  break;

                }


            }
            else if(site==6)
            {
                // Site 6 uses only a side text, with no speaker part.
                if (side == 1)
                    str += GetText("C0150");
                else if (side == 2)
                    str += GetText("C0151");

            }
           
            // Unhandled combinations fall through with whatever text has been built so far.
            return str;
        }
        /// <summary>
        /// Converts a delay in milliseconds to the given unit, taking sound speed as 340 m/s and
        /// rounding to 2 decimals. An unknown unit or "ms" returns the value unchanged.
        /// </summary>
        public static float MsToOther(float currentV, String unit)
        {
            float factor = 1;
            float lv = currentV;
            float rate = 500 * 0.6096f;
            switch (unit)
            {
                case "ms":
                    factor = 1; break;
                case "cm":
                    // For example, 1 ms / 1000 × 340 × 100 gives 34 cm.
                    lv = currentV / 1000f * 340f * 100f; break;
                case "ft":
                    // rate is 500 * 0.6096 = 304.8 and factor is 304.8 / 340, about 0.8965 ms per
                    // foot. Dividing by it gives feet, so 1 ms is about 1.115 ft.
                    factor = rate / 340f;
                    lv = currentV / factor;
                    break;
                case "in":
                    // Same path as cm, then × 0.3937008 inches per cm, so 1 ms gives about 13.39
                    // in.
                    lv = currentV / 1000.0f * 340.0f * 100.0f * 0.3937008f;
                    break;
                default: break;
            }
            // Rounding to 2 decimals means a round trip through OtherToMs can differ from the
            // start value by up to about 0.01.
            return (float)Math.Round(lv, 2);
        }
        /// <summary>
        /// Inverse of MsToOther: converts a value in the given unit back to milliseconds at 340
        /// m/s, rounded to 2 decimals. An unknown unit returns the value unchanged.
        /// </summary>
        public static float OtherToMs(float currentV, String unit)
        {
            float factor = 1;
            float lv = currentV;
            float rate = 500 * 0.6096f;
            switch (unit)
            {
                case "ms":
                    factor = 1; break;
                case "cm":
                    factor = 1 / 340f;
                    // Multiplies by 10/340; for example, 34 cm × 10 / 340 gives 1 ms.
                    lv = currentV * 10 * factor;
                    break;
                case "ft":
                    factor = rate / 340f;
                    lv = currentV * factor;
                    break;
                case "in":
                    // Converts inches to centimetres, then to metres and seconds, then to ms. For
                    // example, 13.39 in gives about 34 cm, 0.34 m, 0.001 s and finally 1 ms.
                    lv = (currentV / 0.3937008f / 100f / 340f) * 1000f;
                    break;
                default: break;
            }
            return (float)Math.Round(lv, 2);
        }

        /// <summary>
        /// Goes through centimetres, so 340 mm becomes 34 cm and then 1 ms.
        /// </summary>
        public static float MmtoMs(float mmdelay)
        {
            return OtherToMs(mmdelay / 10, "cm");
        }
        /// <summary>
        /// 1 ms gives 34 cm, which becomes 340 mm. The cm value is already rounded to 2 decimals,
        /// so the result can step by 0.1 mm.
        /// </summary>
        public static float MsToMm(float msdelay)
        {
            return (float)Math.Round(MsToOther(msdelay, "cm") * 10, 1);
        }
        /// <summary>
        /// Returns 16 bytes, each 0 or 1, with the most significant bit first. For example, 5 gives
        /// binary "101", written to positions 13 to 15 with the leading positions left at 0.
        /// </summary>
        public static byte[] UInt16ToByteArr(UInt16 ui)
        {
            byte[] arr = new byte[16];
            string str = Convert.ToString(ui, 2);
            for (int j = 0; j < str.Length; j++)
            {
                // Right-aligns the binary digits so that shorter numbers are padded with leading
                // zeros.
                arr[j + 16 - str.Length] = Convert.ToByte(str[j].ToString());
            }
            return arr;
        }
        /// <summary>
        /// Inverse of UInt16ToByteArr: each byte's decimal text is joined and parsed as base 2.
        /// Every byte must be 0 or 1, or the parse throws. More than 16 significant digits overflow
        /// UInt16.
        /// </summary>
        public static UInt16 ByteArrToUInt16(byte[] arr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in arr)
            {
                sb.Append(b);
            }
            return Convert.ToUInt16(sb.ToString(), 2);
        }
        /// <summary>
        /// Extension method that returns the element itself if it is a Page. Otherwise it walks up
        /// the Parent chain to the nearest Page and returns null if there is none.
        /// </summary>
        public static Microsoft.Maui.Controls.Page FindParentPage(this Microsoft.Maui.Controls.Element element)
        {
            if (element is Page page)
            {
                return page;
            }

            Element? current = element.Parent;
            while (current != null)
            {
                if (current is Page parentPage)
                {
                    return parentPage;
                }
                current = current.Parent;
            }

            return null;
        }
        /// <summary>
        /// Disconnects any connected BLE device and then navigates the Shell to the route named
        /// PgBle. Being async void, it cannot be awaited, so the caller continues before the
        /// disconnect and navigation finish.
        /// </summary>
        public static async void ScandBle()
        {
            if (SgDev.BleOpt.Ble.IsConnected)
            {
                await SgDev.BleOpt.Ble.DisconnectDeviceAsync();

            }
            await Shell.Current.GoToAsync(nameof(PgBle));
        }
        /// <summary>
        /// Sets LayoutNoLimits on the current Android activity's window so the layout may extend
        /// past the screen's decor areas. Platform.CurrentActivity must be available when this is
        /// called.
        /// </summary>
        public static void SetAndroidDisplay()
        {
            Platform.CurrentActivity.Window.SetFlags(WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
        }

        /// <summary>
        /// Registry of switchable views by key. ShowView expects every entry to implement IVew.
        /// </summary>
        public static Dictionary<String, ContentView> ViewList = new Dictionary<string, ContentView>();
        /// <summary>
        /// Makes only the view for key visible, asks it to refresh and sets the main page title to
        /// the key. The key must be present and its view must implement IVew, or the lookup or the
        /// refresh call throws.
        /// </summary>
        public static void ShowView(String key)
        {
            foreach (String skey in ViewList.Keys)
            {
                // Every registered view is visited, so showing one view hides all the others in
                // the same pass.
                ViewList[skey].IsVisible = (skey == key);
            }
            (ViewList[key] as IVew).RefreshPage();
            MainPage.SetTitel(key);
        }

        /// <summary>
        /// Fixed palette of 16 colors used by position; the same RGB value appears at positions 1
        /// and 8.
        /// </summary>
        public static Color[] ColorList = new Color[]{ Colors.Green, Color.FromRgb(103, 165, 216),Color.FromRgb(192,0,192),Colors.Red,
                                                        Color.FromRgb(156,116,132) ,Color.FromRgb(145,230,232),Color.FromRgb(255,192,255),
                                                        Color.FromRgb(185,244,45) , Color.FromRgb(103,165,216), Color.FromRgb(255,215,000), Color.FromRgb(238,106,167), Color.FromRgb(013,124,207),
                                                        Color.FromRgb(100,050,050), Color.FromRgb(150,100,010), Color.FromRgb(200,020,150), Color.FromRgb(040,080,200)
        };

    }

}
