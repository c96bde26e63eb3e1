/*
 * Loads a stored channel from the server into an in-memory DTChannel, and also turns a signal's
 * alerts into events, uploads a measurement file and reads measurement result values. OpenChannel
 * fetches the channel record, decides from its modes whether samples come inline with the record
 * or from separately requested channel logs, converts the requested time window into sample
 * indices, sizes the channel buffer, and decodes each text or array payload into it while tracking
 * value extremes. The other methods post or get a server URL and parse the XML reply. They share
 * the error and errorString fields with the request helpers. OpenChannel reads error right after
 * GetChannel, and GetResultValues reads xmlnode_position after each GetNode call, so these depend
 * on the helpers setting them.
 */
using System;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Device;
using GALRALIX.DT.Lib1.DO.Report;
using GALRALIX.Lib.Utils;
using System.Threading.Tasks;


using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.Misc;
using GALRALIX.DT.Lib1.Signal;
using GALRALIX.DT.Lib2.Base;


namespace GALRALIX.DT.Lib2.DB
{
	public partial class DTDBDataAccess : DTObjectBase
	{
        //#####################################################################################//
		// Channel Access																		//
		//#####################################################################################//
		public async Task<(DTChannel chOut,int res)>
			OpenChannel(long channel_id,
			bool doNotLoadData=false,
			int compress=1,
			double sStart=0,
			double sView=0,
			bool reverseStart=false)
		{
			DTChannel chOut;

			// The error field checked below is read after this request returns, so it reflects
			// this GetChannel call.
			DTDBChannel dtChannel = await GetChannel(0,3,channel_id,compress);
			DSArrayList<DTDBChannelLog> dtChannelLogs=null;

			int c0=this.STCurrent;
			this.STCurrent++;

			// Error 1 is reported separately as -1. Every other positive error, and a null record,
			// collapse into -2.
			if(error==1){//no connection
				return (null,-1);
			}
			else if(error>0)
			{
				return (null,-2);
			}
			if(dtChannel==null){
				return (null,-2);
			}

			// The record's fields are copied onto a fresh DTChannel. data_mode 4 marks channels
			// whose samples are DSData objects rather than plain numbers.
			DTChannel ch = new DTChannel();
			dtChannel.ToDTObj(ch);
			ch.data_mode=3;
			if(ch.data_type==DSDataType.DSData)
				ch.data_mode=4;

			//Add Signal Info
			if(dtChannel.date==null)
				dtChannel.date=dtChannel.resdate;
			// Uses resdate when date is empty. Once StartDate has been parsed with the record's
			// datetime_mode, the channel's datetime_mode is set to 1.
			if(dtChannel.date!=null){
				ch.StartDate=GetDTUtils().GetDate(dtChannel.date,dtChannel.datetime_mode);
				ch.datetime_mode=1;
			}
			ch.DBID=""+dtChannel.ID;

			// The database record stays attached to the channel as online_obj.
			ch.online_obj=dtChannel;

			//Sensitivity setting		
			if(ch.VStep==0){
				// Default vertical scale, applied only when the server sent VStep 0: ECG gets
				// 0.004 per unit starting at -0.5, PL gets 4 from 0, and RR, RR1 and every other
				// category get 1 from 0.
				if(ch.ch_cattype==DTChCatType.ECG)
				{
					ch.VStep=0.004;
					ch.VStart=-0.5;
				}
				else if(ch.ch_cattype==DTChCatType.PL)
				{
					ch.VStep=4;
					ch.VStart=0;
				}
				else if(ch.ch_cattype==DTChCatType.RR || ch.ch_cattype==DTChCatType.RR1)
				{
					ch.VStep=1;
					ch.VStart=0;
				}
				else
				{
					ch.VStep=1;
					ch.VStart=0;
				}
			}
			//Timescale setting
			if(ch.XStep==0){
				// A frequency of 0 would make XStep infinite, so it is forced to 1. For example,
				// frequency 250 gives XStep 0.004 s per sample.
				if(ch.frequency==0)
					ch.frequency=1;
				// RR channels step by one unit per sample regardless of frequency.
				if(ch.ch_cattype==DTChCatType.RR || ch.ch_cattype==DTChCatType.RR1)
				{
					ch.XStep=1;
					ch.XStart=0;
				}
				else
				{
					ch.XStep=1.0/ch.frequency;
					ch.XStart=0;
				}
			}
			// log_mode decides where the samples live. With 2, 3 or 4 they come from channel logs
			// fetched below, and with any other value they come inline in dtChannel.data. Status
			// 11 forces log mode 2 unless the mode is already 3.
			int log_mode=dtChannel.data_mode1;
			if(dtChannel.status==11 && log_mode!=3)
				log_mode=2;
			int dtSize=DSConvert.GetDataTypeBytes(ch.data_type);
			long sz=dtChannel.Size;
            // For a reverse start, the total length is taken from the lowercase size member in log
            // modes, or when Size is not positive. sStart then becomes the distance from the start
            // of the data. Example: size 10000 and XStep 0.004 give 40 s; sStart 5 and sView 10
            // give 40-5-10 = 25, and negative results are clamped to 0.
            if (reverseStart)
			{
                if (log_mode == 2 || log_mode == 3 || log_mode == 4)
                {
                    sz = dtChannel.size;
                }
                if (sz <= 0)
                {
                    sz = dtChannel.size;
                }
                sStart = sz * ch.XStep - sStart - sView;
                if (sStart < 0)
                {
                    sStart = 0;
                }
			}
            // Shifting XStart keeps the x axis in absolute time even though the buffer begins at
            // the first sample of the window.
            if (sStart != 0)
			{
                ch.XStart += sStart;
			}

            // Seconds are converted to sample indices and truncated. For example, 25 s and 10 s at
            // XStep 0.004 give start 6250 and view 2500.
            int start = (int)(sStart / ch.XStep);
            int view = (int)(sView / ch.XStep);

			dtChannelLogs=null;
            if (log_mode == 2 || log_mode == 3 || log_mode == 4)
            {
                if (!doNotLoadData)
                {
                    // Requests the logs for this channel's ID and measurement, passing start and
                    // start+view as the sample bounds along with the compress level.
                    dtChannelLogs = await GetChannelLogs(0, 4, DTChCatType.Unknown, 0, dtChannel.status, 0, 0, dtChannel.measurement, 0, dtChannel.ID, 0, "", "", 0, 0, start, start + view, 2, 0, compress);
                }
              
                // In log modes the total length is taken from the last returned log: its start_nb
                // plus its Size. For example, start_nb 9000 and Size 1000 give sz 10000.
                if (dtChannelLogs != null && dtChannelLogs.Count > 0)
                {
                    sz = dtChannelLogs[dtChannelLogs.Count - 1].start_nb + dtChannelLogs[dtChannelLogs.Count - 1].Size;
                }
            }
            else
            {
                sz = dtChannel.Size;
            }

            // An empty channel is an error only when data was actually requested.
            if (sz <= 0 && doNotLoadData == false)
            {
                return (null,-2);
            }

			// sz becomes the buffer length. A view smaller than sz wins. With no view, the samples
			// before start are dropped. Example: sz 10000 and start 6250 give 2500 with view 2500,
			// and 3750 with view 0. If view is at least sz, sz is kept.
			if(view>0 && view<sz)
			{
				sz=view;
			}
			else if(view==0 && start!=0)
			{
				sz-=start;
			}
            
			// Starting at opposite extremes lets the first valid value replace both. If nothing
			// valid is seen, c_min stays above c_max, and the final range block then skips them.
			double c_min=double.MaxValue;
            double c_max=double.MinValue;
            double each=0;
			// Modes 0, 1 and 4 hold one value per sample. Mode 4 also stores a minimum and a
			// maximum in slots 1 and 2 of the second index.
			if(ch.mode==0 || ch.mode==1 || ch.mode==4)
			{
				if(ch.data==null)
					ch.data=new DTChannelData2D();
				// GetChannelData is handed the current data object and returns the storage that
				// matches the mode and data types.
				ch.data=DTChannel.GetChannelData(ch.data,ch.mode,
					ch.data_type,ch.data_type1,ch.data_type2,0,-1,-1);
                // In log modes 3 and 4 with a chunk size, empty chunks are allowed and the invalid
                // value and its limits are registered, so missing stretches need not be filled.
                if (log_mode == 3 || log_mode == 4)
                {
                    if (ch.data_chunk_size > 0 && ch.data != null)
                    {
                        ch.data.EnableEmptyChunks = true;
                        ch.data.DataChunkSize = ch.data_chunk_size;
                        ch.SetInvalidValue(ch.invalid_value, ch.invalid_min, ch.invalid_max);
                    }
                }
                // Above 60000 samples (except in log mode 3) the buffer is set up with
                // initDataWithOffset(sz-60000, sz). For example, sz 100000 passes 40000 and
                // 100000.
                if (sz > 60000 && log_mode != 3)
                {
                    ch.initDataWithOffset(sz-60000, sz);
                }
                else
                {
                    ch.initData(sz);
                }

                // In log mode 2 every slot is first set to the invalid value, or to null for
                // DSData, so gaps between log segments stay marked invalid after the logs are
                // written.
                if (ch.invalid_value != 0 && log_mode == 2)
                {
                    if (ch.data_type == DSDataType.DSData)
                    {
                        for (int i2 = 0; i2 < sz; i2++)
                        {
                            ch.SetObj(null, i2);
                        }
                    }
                    else
                    {
                        for (int i2 = 0; i2 < sz; i2++)
                        {
                            ch[i2] = ch.invalid_value;
                        }
                    }
                }
				// search1 is the number of payloads to decode: 1 for the inline record, or the
				// number of loaded logs. With no logs, for instance with doNotLoadData, it is 0
				// and nothing is decoded.
				int search1=1;
                if (log_mode == 2 || log_mode == 3 || log_mode == 4)
				{
					search1=0;
					if(dtChannelLogs!=null && dtChannelLogs.Count>0)
						search1=dtChannelLogs.Count;
				}
				for(int s1=0;s1<search1;s1++)
				{
                    int tData_mode = dtChannel.data_mode;
                    string tData = dtChannel.data;
					string tDataMin="";
					string tDataMax="";
					long Size=dtChannel.Size;
                    // tActualOffset maps a payload index to a buffer index. Inline data starts at
                    // sample 0, so the offset is -start. A log starts at its start_nb, so a log
                    // with start_nb 7000 and start 6250 writes its first value at index 750.
                    long tActualOffset = -start;
					if(ch.mode == 4)
					{
						tDataMin=dtChannel.data_min;
						tDataMax=dtChannel.data_max;
					}
                    if (log_mode == 2 || log_mode == 3 || log_mode == 4)
					{
						DTDBChannelLog l1=dtChannelLogs[s1];
						
						tData_mode=l1.data_mode;
						tData=l1.data;
						tDataMin="";
						tDataMax="";
						Size=l1.Size;
                        tActualOffset = (l1.start_nb - start);
						if(ch.mode == 4)
						{
							tDataMin=l1.data_min;
							tDataMax=l1.data_max;
						}
					}
					// Modes 0 and 1 carry comma-separated text. Adding a trailing comma to
					// non-empty strings gives every split the same shape, with the values followed
					// by one empty element.
					if(tData_mode==1 || tData_mode==0)
					{
						if(tData.CompareTo("")!=0 && tData.Substring(tData.Length-1,1).CompareTo(",")!=0)
							tData+=",";
						if(ch.mode == 4)
						{
							if(tDataMin.CompareTo("")!=0 && tDataMin.Substring(tDataMin.Length-1,1).CompareTo(",")!=0)
								tDataMin+=",";
							if(tDataMax.CompareTo("")!=0 && tDataMax.Substring(tDataMax.Length-1,1).CompareTo(",")!=0)
								tDataMax+=",";
						}
						string[] t=null;
						string[] tMin=null;
						string[] tMax=null;
						if(tData!=null)
                            t = tData.Split(',');
						if(ch.mode == 4)
						{
							if(tDataMin!=null)
                                tMin = tDataMin.Split(',');
							if(tDataMax!=null)
                                tMax = tDataMax.Split(',');
						}
						// Size comes from the record or log, not from the split. Positions past
						// the end of the split array are skipped and keep whatever the buffer
						// already held.
						for(int i2=0;i2<Size;i2++)
						{	
							if(t!=null && t.Length>i2)
							{
								each=ToDouble(t[i2],ch.invalid_value);
                                ch[tActualOffset + i2, 0, 0, 0] = each;
								if(ch.IsInvalidValue(each) == false)
								{
									if(c_min > each)
										c_min=each;
									if(c_max < each)
										c_max=each;
								}
							}
							if(ch.mode == 4)
							{
								if(tMin!=null && tMin.Length>i2)
								{
									each=ToDouble(tMin[i2],ch.invalid_value);
                                    ch[tActualOffset + i2, 1, 0, 0] = each;
									if(ch.IsInvalidValue(each) == false)
									{
										if(c_min > each)
											c_min=each;
										if(c_max < each)
											c_max=each;
									}
								}
								if(tMax!=null && tMax.Length>i2)
								{
									each=ToDouble(tMax[i2],ch.invalid_value);
                                    ch[tActualOffset + i2, 2, 0, 0] = each;
									if(ch.IsInvalidValue(each) == false)
									{
										if(c_min > each)
											c_min=each;
										if(c_max < each)
											c_max=each;
									}
								}
							}
						}
					}
					else if(tData_mode==4 || ch.data_type == DSDataType.DSData)
					{
                        IDSData[, ,] dt = DecodeArray3DSData("data_array", ref tData, ch.data_type, ch.data_type1, ch.mode, (int)Size, (int)ch.YSize, (int)ch.ZSize);
                        IDSData[, ,] dt_min = DecodeArray3DSData("data_min_array", ref tDataMin, ch.data_type, ch.data_type1, ch.mode, (int)Size, (int)ch.YSize, (int)ch.ZSize);
                        IDSData[, ,] dt_max = DecodeArray3DSData("data_max_array", ref tDataMax, ch.data_type, ch.data_type1, ch.mode, (int)Size, (int)ch.YSize, (int)ch.ZSize);
						
						IDSData dt3=null;
                        for (int i2 = 0; i2 < Size; i2++)
						{
								// Decoded arrays can be shorter than Size, so every index is
								// checked against GetLength(0) before it is read.
								if(dt!=null && i2>=0 && i2<dt.GetLength(0))
								{
									dt3=dt[i2,0,0];
                                    ch.SetObj(dt3, tActualOffset + i2);
									if(dt3!=null)
									{
										each=dt3.GetValue(0,0);
										if(ch.IsInvalidValue(each) == false)
										{
											if(c_min > each)
												c_min=each;
											if(c_max < each)
												c_max=each;
										}
									}
								}
								if(ch.mode == 4)
								{
									if(dt_min!=null && i2>=0 && i2<dt_min.GetLength(0))
									{
										dt3=dt_min[i2,0,0];
                                        ch.SetObj(dt3, tActualOffset + i2, 1, 0);
										if(dt3!=null)
										{
											each=dt3.GetValue(0,0);
											if(ch.IsInvalidValue(each) == false)
											{
												if(c_min > each)
													c_min=each;
												if(c_max < each)
													c_max=each;
											}
										}
									}
									if(dt_max!=null && i2>=0 && i2<dt_max.GetLength(0))
									{
										dt3=dt_max[i2,0,0];
                                        ch.SetObj(dt3, tActualOffset + i2, 2, 0);
										if(dt3!=null)
										{
											each=dt3.GetValue(0,0);
											if(ch.IsInvalidValue(each) == false)
											{
												if(c_min > each)
													c_min=each;
												if(c_max < each)
													c_max=each;
											}
										}
									}
								}
						}
					}
					else if(tData_mode==2 || tData_mode==3)
					{
						// Modes 2 and 3 decode into double arrays. Only element [i,0,0] is used,
						// since these channel modes hold one value per sample.
						double[,,] dt = DecodeArray3Double("data_array",ref tData,ch.data_type,ch.mode,(int)Size,(int)ch.YSize,(int)ch.ZSize);
						double[,,] dt_min = DecodeArray3Double("data_min_array",ref tDataMin,ch.data_type,ch.mode,(int)Size,(int)ch.YSize,(int)ch.ZSize);
						double[,,] dt_max = DecodeArray3Double("data_max_array",ref tDataMax,ch.data_type,ch.mode,(int)Size,(int)ch.YSize,(int)ch.ZSize);
						for(int i2=0;i2<Size;i2++)
						{
								if(dt!=null && i2>=0 && i2<dt.GetLength(0))
								{
									each=dt[i2,0,0];
									ch[tActualOffset + i2, 0, 0, 0] = each;
									if(ch.IsInvalidValue(each) == false)
									{
										if(c_min > each)
											c_min=each;
										if(c_max < each)
											c_max=each;
									}
								}
								if(ch.mode == 4)
								{
									if(dt_min!=null && i2>=0 && i2<dt_min.GetLength(0))
									{
										each=dt_min[i2,0,0];
										ch[tActualOffset + i2, 1, 0, 0] = each;
										if(ch.IsInvalidValue(each) == false)
										{
											if(c_min > each)
												c_min=each;
											if(c_max < each)
												c_max=each;
										}
									}
									if(dt_max!=null && i2>=0 && i2<dt_max.GetLength(0))
									{
										each=dt_max[i2,0,0];
										ch[tActualOffset + i2, 2, 0, 0] = each;
										if(ch.IsInvalidValue(each) == false)
										{
											if(c_min > each)
												c_min=each;
											if(c_max < each)
												c_max=each;
										}
									}
								}
						}
					}
				}
			}
			else if(ch.mode==2)
			{
				

				// Mode 2 stores YSize values per sample. SetSizeY runs before initData so the
				// allocation covers the second dimension.
				if(ch.data==null)
					ch.data=new DTChannelData2D();
				ch.data=DTChannel.GetChannelData(ch.data,ch.mode,
					ch.data_type,ch.data_type1,ch.data_type2,0,-1,-1);		
                if (log_mode == 3 || log_mode == 4)
                {
                    if (ch.data_chunk_size > 0 && ch.data != null)
                    {
                        ch.data.EnableEmptyChunks = true;
                        ch.data.DataChunkSize = ch.data_chunk_size;
                        ch.SetInvalidValue(ch.invalid_value, ch.invalid_min, ch.invalid_max);
                    }
                }
				ch.SetSizeY((int)ch.YSize);
                if (sz > 60000 && log_mode != 3)
                {
                    ch.initDataWithOffset(sz -60000, sz);
                }
                else
                {
                    ch.initData(sz);
                }
                
				// In mode 2 the extremes are taken from the channel's current Min and Max, and the
				// decoding loops below do not update them.
				c_min=ch.Min;
				c_max=ch.Max;
                if (ch.invalid_value != 0 && log_mode == 2)
                {
                    if (ch.data_type == DSDataType.DSData)
                    {
                        for (int i2 = 0; i2 < sz; i2++)
                        {
                            for (int j1 = 0; j1 < ch.YSize; j1++)
                            {
                                ch.SetObj(null, i2, j1, 0);
                            }
                        }
                    }
                    else
                    {
                        for (int i2 = 0; i2 < sz; i2++)
                        {
                            for (int j1 = 0; j1 < ch.YSize; j1++)
                            {
                                ch[i2, j1, 0, 0] = ch.invalid_value;
                            }
                        }
                    }
                }
				int search1=1;
                if (log_mode == 2 || log_mode == 3 || log_mode == 4)
				{
					search1=0;
					if(dtChannelLogs!=null && dtChannelLogs.Count>0)
						search1=dtChannelLogs.Count;
				}
				for(int s1=0;s1<search1;s1++)
				{
                    int tData_mode = dtChannel.data_mode;
                    string tData = dtChannel.data;
					long Size=dtChannel.Size;
                    long tActualOffset = -start;
                    if (log_mode == 2 || log_mode == 3 || log_mode == 4)
					{
						DTDBChannelLog l1=dtChannelLogs[s1];

						tData_mode=l1.data_mode;
						tData=l1.data;
						Size=l1.Size;
                        tActualOffset = (l1.start_nb - start);
					}
					if(tData_mode==1 || tData_mode==0)
					{
						// Text payloads here also accept | and & as separators. Values are laid
						// out sample by sample, at index i2*YSize+j1, so with YSize 3, sample 2
						// column 1 reads element 7. A missing element is written as 0.
						string[] t=(tData+"").Replace("|",",").Replace("&",",").Split(',');
						for(int i2=0;i2<Size;i2++)
						{
							for(int j1=0;j1<ch.YSize;j1++)
							{
								int jj=(int)(i2*ch.YSize+j1);
								each=0;
								if(t.Length>jj)
								{
									each=ToDouble(t[jj],ch.invalid_value);
								}
                                ch[tActualOffset + i2, j1, 0, 0] = each;
							}
						}
					}
					else if(tData_mode==4 || ch.data_type == DSDataType.DSData)
					{
                        // Each decoded DSData object is stored per sample and column through
                        // SetObj.
                        IDSData[, ,] dt = DecodeArray3DSData("data_array", ref tData, ch.data_type, ch.data_type1, ch.mode, (int)Size, (int)ch.YSize, (int)ch.ZSize);
						IDSData dt3=null;
                        for (int i2 = 0; i2 < Size; i2++)
						{
							for(int j1=0;j1<ch.YSize;j1++)
							{
									dt3=dt[i2,j1,0];
                                    ch.SetObj(dt3, tActualOffset + i2, j1, 0);
							}	
						}
					}
					else if(tData_mode==2 || tData_mode==3)
					{
						// Double payloads are copied cell by cell into the buffer at the shifted
						// sample index.
						double[,,] dt = DecodeArray3Double("data_array",ref tData,ch.data_type,ch.mode,(int)Size,(int)ch.YSize,(int)ch.ZSize);
                        for (int i2 = 0; i2 < Size; i2++)
						{
							for(int j1=0;j1<ch.YSize;j1++)
							{
									each=dt[i2,j1,0];
                                    ch[tActualOffset + i2, j1, 0, 0] = each;
							}	
						}
					}
				}
			}
			else if(ch.mode==3)
			{
				

				// Mode 3 stores a YSize by ZSize block per sample, and both sizes are set before
				// allocation.
				if(ch.data==null)
					ch.data=new DTChannelData3D();
				ch.data=DTChannel.GetChannelData(ch.data,ch.mode,
					ch.data_type,ch.data_type1,ch.data_type2,0,-1,-1);	
                if (log_mode == 3 || log_mode == 4)
                {
                    if (ch.data_chunk_size > 0 && ch.data != null)
                    {
                        ch.data.EnableEmptyChunks = true;
                        ch.data.DataChunkSize = ch.data_chunk_size;
                        ch.SetInvalidValue(ch.invalid_value, ch.invalid_min, ch.invalid_max);
                    }
                }
				ch.SetSizeY((int)ch.YSize);
				ch.SetSizeZ((int)ch.ZSize);
                if (sz > 60000 && log_mode != 3)
                {
                    ch.initDataWithOffset(sz -60000, sz);
                }
                else
                {
                    ch.initData(sz);
                }

				// As in mode 2, the extremes come from the channel's current Min and Max.
				c_min=ch.Min;
				c_max=ch.Max;
                if (ch.invalid_value != 0 && log_mode == 2)
                {
                    if (ch.data_type == DSDataType.DSData)
                    {
                        for (int i2 = 0; i2 < sz; i2++)
                        {
                            for (int j1 = 0; j1 < ch.YSize; j1++)
                            {
                                for (int k1 = 0; k1 < ch.ZSize; k1++)
                                {
                                    ch.SetObj(null, i2, j1, k1);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i2 = 0; i2 < sz; i2++)
                        {
                            for (int j1 = 0; j1 < ch.YSize; j1++)
                            {
                                for (int k1 = 0; k1 < ch.ZSize; k1++)
                                {
                                    ch[i2, j1, k1, 0] = ch.invalid_value;
                                }
                            }
                        }
                    }
                }
				int search1=1;
                if (log_mode == 2 || log_mode == 3 || log_mode == 4)
				{
					search1=0;
					if(dtChannelLogs!=null && dtChannelLogs.Count>0)
						search1=dtChannelLogs.Count;
				}
				for(int s1=0;s1<search1;s1++)
				{
                    int tData_mode = dtChannel.data_mode;
                    string tData = dtChannel.data;
					long Size=dtChannel.Size;
                    long tActualOffset = -start;
                    if (log_mode == 2 || log_mode == 3 || log_mode == 4)
					{
						DTDBChannelLog l1=dtChannelLogs[s1];

						tData_mode=l1.data_mode;
						tData=l1.data;
						Size=l1.Size;
                        tActualOffset = (l1.start_nb - start);
					}
					if(tData_mode==1 || tData_mode==0)
					{
						// The flat index is i2*YSize*ZSize + j1*ZSize + k1. With YSize 2 and ZSize
						// 4, cell (1,1,2) reads element 8+4+2 = 14. Missing elements are written
						// as 0.
						string[] t=(tData+"").Replace("|",",").Replace("&",",").Split(',');
						for(int i2=0;i2<Size;i2++)
						{
							for(int j1=0;j1<ch.YSize;j1++)
							{
								for(int k1=0;k1<ch.ZSize;k1++)
								{
									int jj=(int)(i2*ch.YSize*ch.ZSize+j1*ch.ZSize+k1);
									each=0;
									if(t.Length>jj)
									{
											each=ToDouble(t[jj],ch.invalid_value);
									}
                                    ch[tActualOffset + i2, j1, k1, 0] = each;
								}
							}	
						}
					}
					else if(tData_mode==4 || ch.data_type == DSDataType.DSData)
					{
                        // DSData objects are placed one per cell at the shifted sample index.
                        IDSData[, ,] dt = DecodeArray3DSData("data_array", ref tData, ch.data_type, ch.data_type1, ch.mode, (int)Size, (int)ch.YSize, (int)ch.ZSize);
						IDSData dt3=null;
                        for (int i2 = 0; i2 < Size; i2++)
						{
							for(int j1=0;j1<ch.YSize;j1++)
							{
								for(int k1=0;k1<ch.ZSize;k1++)
								{
									dt3=dt[i2,j1,k1];
                                    ch.SetObj(dt3, tActualOffset + i2, j1, k1);
								}
							}	
						}
					}
					else if(tData_mode==2 || tData_mode==3)
					{
						// Double payloads are copied cell by cell, in the same order as the text
						// branch.
						double[,,] dt = DecodeArray3Double("data_array",ref tData,ch.data_type,ch.mode,(int)Size,(int)ch.YSize,(int)ch.ZSize);
						for(int i2=0;i2<Size;i2++)
						{
							for(int j1=0;j1<ch.YSize;j1++)
							{
								for(int k1=0;k1<ch.ZSize;k1++)
								{
									each=dt[i2,j1,k1];
                                    ch[tActualOffset + i2, j1, k1, 0] = each;
								}
							}	
						}
					}
				}
			}
				

			// When no range was set, fixed ranges are used per category. Otherwise the observed
			// raw extremes are scaled with the server's VStep and VStart. If nothing valid was
			// seen, no range is set.
			if(ch.Min == 0 && ch.Max == 0)
            {
                if (ch.ch_cattype == DTChCatType.ECG)
                {
                    ch.Min = -5;
                    ch.Max = 5;
                }
                else if (ch.ch_cattype == DTChCatType.PL)
                {
                    ch.Min = 0;
                    ch.Max = 1024;
                }
                else if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
                {
                    ch.Min = 300;
                    ch.Max = 1600;
                }
                else if (c_min <= c_max)
                {
                    // The record's VStep and VStart are used, not the defaults set on ch. For
                    // example, c_min 100, VStep 0.004 and VStart -0.5 give Min -0.1, and a record
                    // VStep of 0 collapses both bounds to VStart.
                    ch.Min = c_min * dtChannel.VStep + dtChannel.VStart;
                    ch.Max = c_max * dtChannel.VStep + dtChannel.VStart;
                }
			}

			// Reaching this point means success, even when no payload was decoded.
			return (ch,1);
		}

		/// <summary>
		/// Requests the alerts for signal_id and appends each dated one to signal.eventList as a
		/// DTEvent. Nothing is added unless the signal has a first channel with samples. Returns 1
		/// in every case, including when the request returns nothing.
		/// </summary>
		public async Task<int>
			OpenMeasurementEvents(long measurement_id,long signal_id, DTSignal signal)
		{
            DSArrayList<DTDBAlert> dtAlerts = await GetAlerts(0, 4, 0, 1, 0, DTChCatType.Unknown, 0, 0, 0, 0, 0, signal_id, 0, 0, 0, 1, 0, 0, 0, 0, "", "", 0, null);

			if(dtAlerts!=null && dtAlerts.Count>0 && signal.GetChannelCount()>0 && signal.GetChannel(0)!=null 
				&& signal.GetChannel(0).Size>0)
			{	
				// Event times are measured from the signal's start date. An alert 90 s after that
				// date gets Time 90, and an alert before it gets a negative time.
				DateTime tDateEvent=(DateTime)GetDTUtils().GetDate(signal.signalinfo.date,signal.signalinfo.datetime_mode);
				for(int i=0;i<dtAlerts.Count;i++)
				{
					// The list is created only when there is at least one alert to walk through.
					if(signal.eventList==null)
						signal.eventList=new DSArrayListEvent();
					DTDBAlert alert1=dtAlerts[i];
					// Alerts without a date are skipped, because their Time could not be placed on
					// the signal.
					if (alert1 != null && alert1.Date != null && alert1.Date != DSDateTime.Empty)
					{
						DSDateTime d2=GetDTUtils().GetDate(alert1.date, alert1.datetime_mode);
						double time=0;
						if(d2!=null) {
							time=DSDateTime.GetTimeSpanSeconds(d2.Ticks-tDateEvent.Ticks);
						}
                        DTEvent event1 = new DTEvent();
						event1.Status=1;
						event1.Time=time;
						event1.Offset=alert1.Offset;
						event1.Duration=alert1.Duration;
						event1.DBID=""+alert1.ID;
						event1.AnnotationType=alert1.AnnotationType;
						event1.SeverityLevel=alert1.SeverityLevel;
						event1.Type=alert1.Type;
						event1.Type1=alert1.Type1;
						event1.Type2=alert1.Type2;
						event1.ViewType=alert1.ViewType;
						event1.Mode=alert1.Mode;
						event1.Date=alert1.Date;
						event1.DateTimeMode=alert1.DateTimeMode;
						event1.DTParameter=alert1.DTParameter;
						event1.ChCatType=alert1.ChCatType;
						event1.ChannelType=alert1.ChannelType;
						if(alert1.channel_obj!=null){
							event1.ChannelDBID=""+alert1.channel_obj.ID;
						}
						event1.ChannelIndex=alert1.ChannelIndex;
						event1.AlertValue=alert1.AlertValue;
						event1.AlertUnits=alert1.AlertUnits;
						event1.Comments=alert1.Comments;
						event1.Parameters=alert1.Parameters;
						event1.AlertSetting=alert1.AlertSetting;
						event1.AlertText=alert1.AlertText;
						// For ECG, sleep and EEG alerts, chosen by category or by the listed
						// channel type code, an empty AlertText is replaced by the name looked up
						// from AnnotationType. For every other category the alert's own text is
						// kept.
						if(event1.ChCatType==DTChCatType.ECG || event1.ChannelType==1096){
							if((event1.AlertText??"")=="")
							    event1.AlertText=GetDTUtils().GetECGEventName(event1.AnnotationType);
						}else if(event1.ChCatType==DTChCatType.Sleep || event1.ChannelType==1149){
							if((event1.AlertText??"")=="")
							    event1.AlertText=GetDTUtils().GetSleepEventName(event1.AnnotationType);
						}
						else if(event1.ChCatType==DTChCatType.EEG || event1.ChannelType==1150){
							if((event1.AlertText??"")=="")
							    event1.AlertText=GetDTUtils().GetEEGEventName(event1.AnnotationType);
						}else{
							event1.AlertText=alert1.AlertText;
						}
						signal.eventList.Add(event1);
					}
				}
			
			}
			


			return 1;
		}


		//#####################################################################################//
		// add Upload file																//
		//#####################################################################################//
        public async Task<DTDBMeasurement> 
            AddMeasurementUpload(long id, IDSStorageFile file, int file_type)
        {
            errorString="";
            error=0;

            String sUrl=ServerUrl+"x_measurement_upload.xml";

            try
            {
                DSHashtable parameters=new DSHashtable();
                parameters.Add("id",id);
                // Login fields are merged into the table first, and file_type is added afterwards.
                parameters=await GetLoginStr(parameters);

                parameters.Add("file_type",file_type);


                string str="";
                // The MIME type follows file_type: 1 and 4 are PDF, 2 and 5 are application/bmf,
                // and 3 is XML. Any other value uploads nothing and leaves str empty for the parse
                // below.
                if(file_type==1 || file_type==4)
                {
                    str = await DSWeb.UploadFileAsync(sUrl,parameters,file,"report_file","application/pdf");
                }
                else if(file_type==2 || file_type==5)
                {
                    str=await DSWeb.UploadFileAsync(sUrl,parameters,file,"report_file","application/bmf");
                }
                else if(file_type==3)
                {
                    str=await DSWeb.UploadFileAsync(sUrl,parameters,file,"report_file","text/xml");
                }

                // Only the measurement node of the reply is handed to the XML parser.
                str=this.GetNode("measurement",ref str);
                DTDBMeasurement dtmeasurement=GetMeasurementByXML(null,ref str);
                return dtmeasurement;
            }
            catch
            {
                return null;
            }
        }

		/// <summary>
		/// Gets a single result value by t, t1 and id. An empty reply sets error 1 with a
		/// connection message, and a server error reported in the XML also returns null.
		/// </summary>
		public async Task<DTDBResultValue> 
			GetResultValue(int t,int t1,long id)
		{
			
			errorString="";
			error=0;

			string sUrl =ServerUrl+"x_measurement_parameter.xml?"+await GetLoginStrAsync()+
				"&t="+t+
				"&t1="+t1+
				"&id="+id;
			string str=await ReadURL(sUrl);
			if(str==null || str.Length<=0)
			{
				errorString="Internet Connection Error";
				error=1;
				return null;
			}
			else if(checkForErrorByXML(ref str)>0)
			{
				return null;
			}

			str = this.GetNode("measurement_parameter",ref str);
			DTDBResultValue res1=GetResultValueByXML(null,ref str);
			return res1;
		}

		/// <summary>
		/// Gets all result values that match the filters for one measurement. An empty reply or a
		/// server error gives null, and a successful reply gives a list, possibly empty. Entries
		/// whose ID is not positive are dropped.
		/// </summary>
		public async Task<DSArrayList<DTDBResultValue>> 
            GetResultValues(int t, int t1, long dt_measurement, int parameter = 0, int step = 0, int test = 0, int group = 0)
		{

            errorString = "";
            error = 0;

            string sUrl=ServerUrl+"x_measurement_parameter.xml?"+await GetLoginStrAsync()+
                "&t="+t+
                "&t1=" + t1 +
                "&parameter=" + parameter +
				"&step="+step+
				"&test="+test+
                "&group=" + group+
                "&dt_measurement=" + dt_measurement;
            string str = await ReadURL(sUrl);
            if(str==null || str.Length<=0)
			{
                errorString="Internet Connection Error";
                error=1;
                return null;
			}
			else if(checkForErrorByXML(ref str)>0)
			{
				return null;
			}

            DSArrayList<DTDBResultValue> systems = new DSArrayList<DTDBResultValue>();
            // Replies over 500000 characters are cut at every closing tag instead of being scanned
            // node by node. The first piece also holds the reply header, so it is replaced by the
            // first node itself. The piece after the last closing tag is ignored by the loop
            // bound.
            if (str.Length > 500000)
            {
                string[] strtok = str.Split(new string[] { "</measurement_parameter>" }, StringSplitOptions.None);
                if (strtok != null && strtok.Length > 1)
                {
                    strtok[0] = this.GetNode("measurement_parameter", ref str);
                    for (int ip = 0; ip < strtok.Length - 1; ip++)
                    {
                        DTDBResultValue result = GetResultValueByXML(null, ref strtok[ip]);
                        if (result != null && result.ID > 0)
                        {
                            systems.Add(result);
                        }
                    }
                }

            }
            else
            {
                // Smaller replies are scanned in order. Each search starts at the found node's
                // position, read from xmlnode_position right after GetNode, plus the node's
                // length. The scan stops when GetNode returns nothing.
                int pos_g1 = 0;
                string node = this.GetNode("measurement_parameter", ref str, pos_g1, 1);
                int xmlnode_position_g1 = xmlnode_position;
                while (node != null && node.Length > 0)
                {
                    DTDBResultValue result = GetResultValueByXML(null, ref node);
                    if (result != null && result.ID > 0)
                    {
                        systems.Add(result);
                    }

                    pos_g1 = xmlnode_position_g1 + node.Length;
                    node = this.GetNode("measurement_parameter", ref str, pos_g1, 1);
                    xmlnode_position_g1 = xmlnode_position;
                }
            }
            return systems;
		}
    }
}
