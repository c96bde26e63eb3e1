/*
 * Fetches, parses, serializes and submits test procedures and text templates as XML, using a
 * server at ServerUrl. The fetch methods build a query URL from the login string and numeric
 * filters and read it with ReadURL. They clear and then set the shared error and errorString
 * fields, and pass each element they find to GetTestProcedureByXML or GetTextTemplateByXML. The
 * list fetches walk the response by asking GetNode for the next element past the end of the
 * previous one. The Set methods turn objects into XML with the GetXMLBy methods and pass it with a
 * matching URL to SetCache, while EditTextTemplate posts one template as a form body.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;


using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.DB
{ 
    public partial class DTDBDataAccess : DTObjectBase
    {
        /// <summary>
        /// Fetches one test procedure by id. It returns null with error 1 and a connection message
        /// when the response is null or empty, and null when checkForErrorByXML reports a positive
        /// value. Otherwise it parses the first test_procedure element, searching from position 0.
        /// </summary>
        public async Task<DTDBTestProcedure> GetTestProcedure(int t, int t1, long id)
        {
            // Cleared first so that a caller sees only the outcome of this request in the shared
            // error fields.
            errorString = "";
            error = 0;
            
            string sUrl = ServerUrl + "x_test_procedure.xml?";

            sUrl += await GetLoginStrAsync();
            sUrl += "&t=" + t.ToString();
            sUrl += "&t1=" + t1.ToString();

            sUrl += "&id=" + id.ToString();
               
            string returnValue = await ReadURL(sUrl);

            // A null or zero-length body counts as a connection failure. A non-empty body may
            // still carry a server error, which is checked next.
            if (returnValue == null || returnValue.Length <= 0)
            {
                errorString = "Internet Connection Error";
                
                error = 1;

                return null;
            }

            // A positive result from checkForErrorByXML means the response reports an error. This
            // method returns null without touching error or errorString itself, and leaves any
            // update of them to that call.
            if (checkForErrorByXML(ref returnValue) > 0)
            {
                return null;
            }

            // Only the first test_procedure element is taken, and any later ones are ignored. Its
            // nested steps are parsed inside GetTestProcedureByXML. If no element is found and the
            // result is null or empty, the parser returns null.
            returnValue = this.GetNode("test_procedure", ref returnValue, 0, 0);

            return DTDBDataAccess.GetTestProcedureByXML(null, ref returnValue);
        }


        /// <summary>
        /// Fetches all test procedures that match the filters, which are all sent as query values.
        /// It returns null on a connection or server error, and an empty list when the response
        /// holds no test_procedure element. Elements that fail to parse, or whose ID is not
        /// positive, are skipped rather than ending the loop.
        /// </summary>
        public async Task<DSArrayList<DTDBTestProcedure>> GetTestProcedures(int t, int t1, int type, int status, long cat, long cat1, int action)
        {
            errorString = "";
            error = 0;
            
            string sUrl = ServerUrl + "x_test_procedure.xml?";

            sUrl += await GetLoginStrAsync();
            sUrl += "&t=" + t.ToString();
            sUrl += "&t1=" + t1.ToString();
            
            sUrl += "&type=" + type.ToString();
            sUrl += "&status=" + status.ToString();
            sUrl += "&cat=" + cat.ToString();
            sUrl += "&cat1=" + cat1.ToString();

            sUrl += "&action=" + action.ToString();
                            
            string returnValue = await ReadURL(sUrl);

            if (returnValue == null || returnValue.Length <= 0)
            {
                errorString = "Internet Connection Error";
                
                error = 1;

                return null;
            }

            if (checkForErrorByXML(ref returnValue) > 0)
            {
                return null;
            }

            // The list is created only after both checks pass. So a failed request returns null,
            // while a successful one with no matches returns an empty list.
            var list = new DSArrayList<DTDBTestProcedure>();
            
            int xpos0 = 0;
            // The loop treats xmlnode_position as the start offset of the element just found. It
            // must be read right after each GetNode call, before the next call replaces it.
            string xdata = this.GetNode("test_procedure", ref returnValue, xpos0, 0);
            
            int xpos = this.xmlnode_position;
    
            while (xdata != null && xdata.Length > 0)
            {
                DTDBTestProcedure item = DTDBDataAccess.GetTestProcedureByXML(null, ref xdata);

                // Elements with an ID that is not positive are dropped, but the search still moves
                // past them.
                if (item != null && item.ID > 0)
                {
                    list.Add(item);
                }

                // Resumes the search just past the element found. For an element that starts at 40
                // and is 120 characters long, the next search starts at 160.
                xpos0 = xpos + xdata.Length;

                xdata = this.GetNode("test_procedure", ref returnValue, xpos0, 0);

                xpos = this.xmlnode_position;

            }

            return list;
        }
               
        /// <summary>
        /// Serializes the list, steps included, inside a DANTEST/TEST_PROCEDURES wrapper and passes
        /// it to SetCache with a query URL. It returns -1 for a null list and 1 otherwise. The only
        /// awaited call is GetLoginStrAsync, and no value from SetCache is used.
        /// </summary>
        public async Task<int> SetTestProcedures(DSArrayList<DTDBTestProcedure> list, int t, int t1, int type, int status, long cat, long cat1, int action)
        {
            if (list == null)
            {
                return -1;
            }
            
            string xdata = "<DANTEST><TEST_PROCEDURES>";
            
            for (int i = 0; i < list.Count;i++)
            {
                DTDBTestProcedure item = list[i];
                
                // Passing 3 as type1 makes GetXMLByTestProcedure include the steps block. An item
                // without a positive ID yields an empty string, so only a newline is added for it.
                xdata += GetXMLByTestProcedure(item, 0, 3) + "\n";
                
            }

            xdata += "</TEST_PROCEDURES></DANTEST>";
        
            string sUrl = ServerUrl + "x_test_procedure.xml?";

            sUrl += await GetLoginStrAsync();
            sUrl += "&t=" + t.ToString();
            sUrl += "&t1=" + t1.ToString();
            
            sUrl += "&type=" + type.ToString();
            sUrl += "&status=" + status.ToString();
            sUrl += "&cat=" + cat.ToString();
            sUrl += "&cat1=" + cat1.ToString();

            sUrl += "&action=" + action.ToString();
            
            // This URL is built with the same keys, in the same order, as in GetTestProcedures.
            SetCache(sUrl, ref xdata);

            return 1;
        }


        /// <summary>
        /// Fills item, or a new object when item is null, from one test_procedure or step element
        /// and returns it. It returns null for null or empty text. Each step element becomes a
        /// child object through a recursive call on the step's own text, so the step elements
        /// nested inside a step end up in that step's steps_list.
        /// </summary>
        public static DTDBTestProcedure GetTestProcedureByXML(DTDBTestProcedure item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0)
            {
                return null;
            }

            if (item == null)
            {
                item = new DTDBTestProcedure();
            }
            
            // Element fields are read only from the part before the first nested step, so a parent
            // without a field does not take a step's value. The search starts at 1 so that a step
            // element does not find its own tag.
            int xhpos = 0;
            string xhead = xdata;
            string xfirst = GetNode("step", ref xdata, 1, 0, out xhpos);
            if (xfirst != null && xfirst.Length > 0)
            {
                // xhpos is where the first step was found, so xhead keeps everything before it.
                // When there is no step, xhead stays the whole text.
                xhead = xdata.Substring(0, xhpos);
            }

            // name, code and id use GetParam on the full text, not on xhead.
            item.name = GetParam("name", ref xdata);
            
            item.code = GetParam("code", ref xdata);
            
            item.id = DSConvert.ToInt64(GetParam("id", ref xdata));

            item.type = DSConvert.ToInt(GetNodeParam("type", "id", ref xhead));
            item.type1 = DSConvert.ToInt(GetNodeParam("type1", "id", ref xhead));
           
            item.status = DSConvert.ToInt(GetNodeParam("status", "id", ref xhead));
            
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xhead));

            item.user = DSConvert.ToInt64(GetNodeParam("user", "id", ref xhead));
            item.cuser = DSConvert.ToInt64(GetNodeParam("cuser", "id", ref xhead));
            item.duser = DSConvert.ToInt64(GetNodeParam("duser", "id", ref xhead));
            
            item.description = GetNodeContent("description", ref xhead);
            
            item.title = GetNodeContent("title", ref xhead);

            // The category id is read once to test it as an int and again to store it as Int64.
            // When the id is missing or not positive, cat_obj is left untouched, so an item passed
            // in keeps its earlier category object.
            if (DSConvert.ToInt(GetNodeParam("cat", "id", ref xhead)) > 0)
            {
                DTDBTestProcedure cat_obj = new DTDBTestProcedure();
                
                cat_obj.id = DSConvert.ToInt64(GetNodeParam("cat", "id", ref xhead));
                
                cat_obj.name = GetNodeParam("cat", "name", ref xhead);
               
                item.cat_obj = cat_obj;
            }

            // The same rule applies to the second category, which is stored in cat1_obj.
            if (DSConvert.ToInt(GetNodeParam("cat1", "id", ref xhead)) > 0)
            {
                DTDBTestProcedure cat_obj = new DTDBTestProcedure();

                cat_obj.id = DSConvert.ToInt64(GetNodeParam("cat1", "id", ref xhead));

                cat_obj.name = GetNodeParam("cat1", "name", ref xhead);

                item.cat1_obj = cat_obj;
            }

            item.start_time = DSConvert.ToDouble(GetNodeContent("start_time", ref xhead));

            item.duration = DSConvert.ToDouble(GetNodeContent("duration", ref xhead));
            
            item.delay = DSConvert.ToDouble(GetNodeContent("delay", ref xhead));
            
            item.delay2 = DSConvert.ToDouble(GetNodeContent("delay2", ref xhead));

            item.text = GetNodeContent("text", ref xhead);
            
            item.text2 = GetNodeContent("text2", ref xhead);
            
            item.text_color = GetNodeContent("text_color", ref xhead);
            
            item.text2_color = GetNodeContent("text2_color", ref xhead);

            item.graph_color = GetNodeContent("graph_color", ref xhead);

            item.bg_color = GetNodeContent("bg_color", ref xhead);
            
            item.alert_type = DSConvert.ToInt(GetNodeContent("alert_type", ref xhead));

            item.sound = GetNodeContent("sound", ref xhead);
            
            item.video = GetNodeContent("video", ref xhead);

            item.image = GetNodeContent("image", ref xhead);

            item.order = DSConvert.ToInt(GetNodeContent("order", ref xhead));
            
            item.view_order = DSConvert.ToInt(GetNodeContent("view_order", ref xhead));

            item.procedure_type = DSConvert.ToInt(GetNodeContent("procedure_type", ref xhead));
            item.stimulation_type = DSConvert.ToInt(GetNodeContent("stimulation_type", ref xhead));


            item.bp_measurement = DSConvert.ToInt(GetNodeContent("bp_measurement", ref xhead));

            // Only the text Y or 1 counts as read-only. Any other value, including a missing
            // element, leaves it false. GetXMLByTestProcedure writes Y, so its output reads back
            // as true.
            item.read_only = false;

            if (GetNodeContent("read_only", ref xhead) == "Y" || GetNodeContent("read_only", ref xhead) == "1")
            {
                item.read_only = true;
            }
            
            item.action = DSConvert.ToInt(GetNodeParam("action", "id", ref xhead));
            
            item.params0 = GetNodeContent("params0", ref xhead);
            
            item.params1 = GetNodeContent("params1", ref xhead);
            
            item.action_params = GetNodeContent("action_params", ref xhead);
            
            // A new list replaces steps_list on every call, even when item was passed in, so steps
            // never build up across calls.
            var list = new DSArrayList<DTDBTestProcedure>();
            
            // This static parser gets each match's position through the out parameter, not through
            // the xmlnode_position field that the instance loops read.
            int xpos0 = 1;
            int xpos = 0;
            string xdata1 = GetNode("step", ref xdata, xpos0, 0, out xpos);

            while (xdata1 != null && xdata1.Length > 0)
            {
                DTDBTestProcedure subitem = DTDBDataAccess.GetTestProcedureByXML(null, ref xdata1);

                if (subitem != null && subitem.ID > 0)
                {
                    list.Add(subitem);
                }

                // The next search starts right after the step just parsed. For a step at 200 that
                // is 80 characters long, the next one is looked for from 280.
                xpos0 = xpos + xdata1.Length;

                xdata1 = GetNode("step", ref xdata, xpos0, 0, out xpos);
            }

            item.steps_list = list;
                   
            return item;
        }
        
        /// <summary>
        /// Builds the XML text for one test procedure. It writes an element with id, name and code
        /// attributes, then a child element only for each field that is non-zero, non-empty or
        /// true. Zero, empty and false values are left out rather than written. It returns an empty
        /// string when item is null or its ID is not positive.
        /// </summary>
        public string GetXMLByTestProcedure(DTDBTestProcedure item, int type, int type1)
        {
            string xdata = "";
            
            if (item == null || item.ID <= 0)
            {
                return xdata;
            }
            
            // name and code go into the attributes exactly as they are. code is also written again
            // as a code child further down.
            xdata = "<test_procedure id=\"" + item.id.ToString() + "\"" + " name=\"" + item.name + "\"" + " code=\"" + item.code + "\"" + ">\n";
                
            if (item.type != 0)
            {
                xdata += "<type id=\"" + item.type.ToString() + "\"></type>";
            }
                
            if (item.type1 != 0)
            {
                xdata += "<type1 id=\"" + item.type1.ToString() + "\"></type1>";
            }
                
            if (item.status != 0)
            {
                xdata += "<status id=\"" + item.status.ToString() + "\"></status>";
            }
           
            // cdate is compared through its string conversion. A null or empty result writes no
            // cdate element.
            if (((string)item.cdate ?? "") != "")
            {
                xdata += "<cdate>" + (string)item.cdate + "</cdate>\n";
            }
            
            if (item.user != 0)
            {
                xdata += "<user id=\"" + item.user.ToString() + "\"></user>";
            }

            if (item.cuser != 0)
            {
                xdata += "<cuser id=\"" + item.cuser.ToString() + "\"></cuser>";
            }

            if (item.duser != 0)
            {
                xdata += "<duser id=\"" + item.duser.ToString() + "\"></duser>";
            }

            if ((item.code ?? "") != "")
            {
                xdata += "<code>" + item.code + "</code>\n";
            }
            
            if ((item.title ?? "") != "")
            {
                xdata += "<title>" + item.title + "</title>\n";
            }
            
            if ((item.description ?? "") != "")
            {
                xdata += "<description>" + item.description + "</description>\n";
            }
            
            // Only the category id is written. The name that the parser reads into cat_obj is not
            // sent back.
            if (item.cat_obj != null && item.cat_obj.id != 0)
            {
                xdata += "<cat id=\"" + item.cat_obj.id.ToString() + "\"></cat>\n";
            }

            if (item.cat1_obj != null && item.cat1_obj.id != 0)
            {
                xdata += "<cat1 id=\"" + item.cat1_obj.id.ToString() + "\"></cat1>\n";
            }

            // The numeric fields are written with plain ToString, so doubles are formatted by the
            // current culture's rules.
            if (item.start_time != 0)
            {
                xdata += "<start_time>" + item.start_time.ToString() + "</start_time>\n";
            }

            if (item.duration != 0)
            {
                xdata += "<duration>" + item.duration.ToString() + "</duration>\n";
            }

            if (item.delay != 0)
            {
                xdata += "<delay>" + item.delay.ToString() + "</delay>\n";
            }

            if (item.delay2 != 0)
            {
                xdata += "<delay2>" + item.delay2.ToString() + "</delay2>\n";
            }

            if ((item.text ?? "") != "")
            {
                xdata += "<text>" + item.text + "</text>\n";
            }

            if ((item.text2 ?? "") != "")
            {
                xdata += "<text2>" + item.text2 + "</text2>\n";
            }

            if ((item.text_color ?? "") != "")
            {
                xdata += "<text_color>" + item.text_color + "</text_color>\n";
            }

            if ((item.text2_color ?? "") != "")
            {
                xdata += "<text2_color>" + item.text2_color + "</text2_color>\n";
            }

            if ((item.graph_color ?? "") != "")
            {
                xdata += "<graph_color>" + item.graph_color + "</graph_color>\n";
            }

            if ((item.bg_color ?? "") != "")
            {
                xdata += "<bg_color>" + item.bg_color + "</bg_color>\n";
            }
            
            if (item.alert_type != 0)
            {
                xdata += "<alert_type>" + item.alert_type.ToString() + "</alert_type>\n";
            }
           
            if ((item.sound ?? "") != "")
            {
                xdata += "<sound>" + item.sound + "</sound>\n";
            }

            if ((item.video ?? "") != "")
            {
                xdata += "<video>" + item.video + "</video>\n";
            }

            if ((item.image ?? "") != "")
            {
                xdata += "<image>" + item.image + "</image>\n";
            }
            
            if (item.procedure_type != 0)
            {
                xdata += "<procedure_type>" + item.procedure_type.ToString() + "</procedure_type>\n";
            }

            if (item.stimulation_type != 0)
            {
                xdata += "<stimulation_type>" + item.stimulation_type.ToString() + "</stimulation_type>\n";
            }

            if (item.bp_measurement != 0)
            {
                xdata += "<bp_measurement>" + item.bp_measurement.ToString() + "</bp_measurement>\n";
            }

            if (item.order != 0)
            {
                xdata += "<order>" + item.order.ToString() + "</order>\n";
            }

            if (item.view_order != 0)
            {
                xdata += "<view_order>" + item.view_order.ToString() + "</view_order>\n";
            }
            
            // Read-only is written as Y, one of the two values GetTestProcedureByXML accepts.
            // False writes nothing.
            if (item.read_only)
            {
                xdata += "<read_only>Y</read_only>\n";
            }

            if ((item.params0 ?? "") != "")
            {
                xdata += "<params0>" + item.params0 + "</params0>\n";
            }

            if ((item.params1 ?? "") != "")
            {
                xdata += "<params1>" + item.params1 + "</params1>\n";
            }

            if (item.action != 0)
            {
                xdata += "<action id=\"" + item.action.ToString() + "\"></action>";
            }
            
            if ((item.action_params ?? "") != "")
            {
                xdata += "<action_params>" + item.action_params + "</action_params>\n";
            }

            // Steps are written only when type1 is 3 and the list has entries. Each one becomes a
            // step element inside a steps wrapper. Steps are written inline with the same field
            // rules as the parent, not through a recursive call, so a step's own steps_list is not
            // written.
            if (type1 == 3 && item.steps_list != null && item.steps_list.Count > 0)
                {
                    xdata += "<steps>\n";

                    for (int i = 0; i < item.steps_list.Count;i++)
                    {
                        DTDBTestProcedure subitem = item.steps_list[i];

                        // The step tag carries only id and name attributes. Its code appears only
                        // as a code child element.
                        xdata += "<step id=\"" + subitem.id.ToString() + "\"" + " name=\"" + subitem.name + "\"" + ">\n";
                
                        if (subitem.type != 0)
                        {
                            xdata += "<type id=\"" + subitem.type.ToString() + "\"></type>";
                        }
                
                        if (subitem.type1 != 0)
                        {
                            xdata += "<type1 id=\"" + subitem.type1.ToString() + "\"></type1>";
                        }
                
                        if (subitem.status != 0)
                        {
                            xdata += "<status id=\"" + subitem.status.ToString() + "\"></status>";
                        }
           
                        if (((string)subitem.cdate ?? "") != "")
                        {
                            xdata += "<cdate>" + (string)subitem.cdate + "</cdate>\n";
                        }
            
                        if (subitem.user != 0)
                        {
                            xdata += "<user id=\"" + subitem.user.ToString() + "\"></user>";
                        }

                        if (subitem.cuser != 0)
                        {
                            xdata += "<cuser id=\"" + subitem.cuser.ToString() + "\"></cuser>";
                        }

                        if (subitem.duser != 0)
                        {
                            xdata += "<duser id=\"" + subitem.duser.ToString() + "\"></duser>";
                        }

                        if ((subitem.code ?? "") != "")
                        {
                            xdata += "<code>" + subitem.code + "</code>\n";
                        }
            
                        if ((subitem.title ?? "") != "")
                        {
                            xdata += "<title>" + subitem.title + "</title>\n";
                        }
            
                        if ((subitem.description ?? "") != "")
                        {
                            xdata += "<description>" + subitem.description + "</description>\n";
                        }
            
                        if (subitem.cat_obj != null && subitem.cat_obj.id != 0)
                        {
                            xdata += "<cat id=\"" + subitem.cat_obj.id.ToString() + "\"></cat>\n";
                        }

                        if (subitem.cat1_obj != null && subitem.cat1_obj.id != 0)
                        {
                            xdata += "<cat1 id=\"" + subitem.cat1_obj.id.ToString() + "\"></cat1>\n";
                        }
                        
                        if (subitem.start_time != 0)
                        {
                            xdata += "<start_time>" + subitem.start_time.ToString() + "</start_time>\n";
                        }

                        if (subitem.duration != 0)
                        {
                            xdata += "<duration>" + subitem.duration.ToString() + "</duration>\n";
                        }

                        if (subitem.delay != 0)
                        {
                            xdata += "<delay>" + subitem.delay.ToString() + "</delay>\n";
                        }

                        if (subitem.delay2 != 0)
                        {
                            xdata += "<delay2>" + subitem.delay2.ToString() + "</delay2>\n";
                        }

                        if ((subitem.text ?? "") != "")
                        {
                            xdata += "<text>" + subitem.text + "</text>\n";
                        }

                        if ((subitem.text2 ?? "") != "")
                        {
                            xdata += "<text2>" + subitem.text2 + "</text2>\n";
                        }

                        if ((subitem.text_color ?? "") != "")
                        {
                            xdata += "<text_color>" + subitem.text_color + "</text_color>\n";
                        }

                        if ((subitem.text2_color ?? "") != "")
                        {
                            xdata += "<text2_color>" + subitem.text2_color + "</text2_color>\n";
                        }

                        if ((subitem.graph_color ?? "") != "")
                        {
                            xdata += "<graph_color>" + subitem.graph_color + "</graph_color>\n";
                        }

                        if ((subitem.bg_color ?? "") != "")
                        {
                            xdata += "<bg_color>" + subitem.bg_color + "</bg_color>\n";
                        }
            
                        if (subitem.alert_type != 0)
                        {
                            xdata += "<alert_type>" + subitem.alert_type.ToString() + "</alert_type>\n";
                        }
           
                        if ((subitem.sound ?? "") != "")
                        {
                            xdata += "<sound>" + subitem.sound + "</sound>\n";
                        }

                        if ((subitem.video ?? "") != "")
                        {
                            xdata += "<video>" + subitem.video + "</video>\n";
                        }

                        if ((subitem.image ?? "") != "")
                        {
                            xdata += "<image>" + subitem.image + "</image>\n";
                        }
            
                        if (subitem.procedure_type != 0)
                        {
                            xdata += "<procedure_type>" + subitem.procedure_type.ToString() + "</procedure_type>\n";
                        }

                        if (subitem.stimulation_type != 0)
                        {
                            xdata += "<stimulation_type>" + subitem.stimulation_type.ToString() + "</stimulation_type>\n";
                        }

                        if (subitem.bp_measurement != 0)
                        {
                            xdata += "<bp_measurement>" + subitem.bp_measurement.ToString() + "</bp_measurement>\n";
                        }

                        if (subitem.order != 0)
                        {
                            xdata += "<order>" + subitem.order.ToString() + "</order>\n";
                        }

                        if (subitem.view_order != 0)
                        {
                            xdata += "<view_order>" + subitem.view_order.ToString() + "</view_order>\n";
                        }
            
                        if (subitem.read_only)
                        {
                            xdata += "<read_only>Y</read_only>\n";
                        }

                        if ((subitem.params0 ?? "") != "")
                        {
                            xdata += "<params0>" + subitem.params0 + "</params0>\n";
                        }

                        if ((subitem.params1 ?? "") != "")
                        {
                            xdata += "<params1>" + subitem.params1 + "</params1>\n";
                        }

                        if (subitem.action != 0)
                        {
                            xdata += "<action id=\"" + subitem.action.ToString() + "\"></action>";
                        }
            
                        if ((subitem.action_params ?? "") != "")
                        {
                            xdata += "<action_params>" + subitem.action_params + "</action_params>\n";
                        }

                        xdata += "</step>\n";
                    }

                    xdata += "</steps>\n";
                }

                // The closing tag is added whether or not steps were written.
                xdata += "</test_procedure>\n";

                return xdata;
        }


        /// <summary>
        /// Fetches one text template by id from x_texttemplate.xml, with the same error handling as
        /// GetTestProcedure. It parses the first texttemplate element in the response.
        /// </summary>
        public async Task<DTDBTextTemplate> GetTextTemplate(int t, int t1, long id)
        {
            errorString = "";
            error = 0;
            
            string sUrl = ServerUrl + "x_texttemplate.xml?";

            sUrl += await GetLoginStrAsync();
            sUrl += "&t=" + t.ToString();
            sUrl += "&t1=" + t1.ToString();

            sUrl += "&id=" + id.ToString();
               
            string returnValue = await ReadURL(sUrl);

            if (returnValue == null || returnValue.Length <= 0)
            {
                errorString = "Internet Connection Error";
                
                error = 1;

                return null;
            }

            if (checkForErrorByXML(ref returnValue) > 0)
            {
                return null;
            }

            returnValue = this.GetNode("texttemplate", ref returnValue, 0, 0);

            return GetTextTemplateByXML(null, ref returnValue);
        }

        /// <summary>
        /// Fetches text templates that match the filters. The parameters after cat default to 0 and
        /// are always sent in the query. It returns null on a connection or server error. Responses
        /// longer than 500000 characters are cut on closing texttemplate tags instead of being
        /// walked node by node with GetNode.
        /// </summary>
        public async Task<DSArrayList<DTDBTextTemplate>> GetTextTemplates(int t, int t1, int type, int status, long cat, long cat1 = 0, int test = 0, int test1 = 0, int type1 = 0, int language = 0)
        {
            errorString = "";
            error = 0;

            var sUrl = ServerUrl + "x_texttemplate.xml?";
            sUrl += await GetLoginStrAsync();
            sUrl += "&t=" + t.ToString();
            sUrl += "&t1=" + t1.ToString();

            sUrl += "&type=" + type.ToString();
            sUrl += "&status=" + status.ToString();
            sUrl += "&cat=" + cat.ToString();
            sUrl += "&cat1=" + cat1.ToString();
            sUrl += "&test=" + test.ToString();
            sUrl += "&test1=" + test1.ToString();
            sUrl += "&type1=" + type1.ToString();
            sUrl += "&language=" + language.ToString();

            var returnValue = await ReadURL(sUrl);

            if (returnValue == null || returnValue.Length <= 0)
            {
                errorString = "Internet Connection Error";

                error = 1;

                return null;
            }

            if (checkForErrorByXML(ref returnValue) > 0)
            {
                return null;
            }

            var list = new DSArrayList<DTDBTextTemplate>();

            // The response is split on the closing tag. With three templates the split gives four
            // pieces, and the loop bound skips the last piece, which is the text after the final
            // closing tag.
            if (returnValue.Length > 500000)
            {
                var returnArray = returnValue.Split(new string[] { "</texttemplate>" }, StringSplitOptions.None);

                if (returnArray != null && returnArray.Length > 1)
                {
                    for (var j = 0; j < returnArray.Length - 1; j++)
                    {
                        // The first piece also holds whatever comes before the first template. So
                        // it is replaced by the first texttemplate node that GetNode finds in the
                        // whole response.
                        if (j == 0) returnArray[0] = this.GetNode("texttemplate", ref returnValue, 0, 0);

                        var item = GetTextTemplateByXML(null, ref returnArray[j]);

                        if (item != null && item.ID > 0)
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            else
            {
                // Smaller responses use the same GetNode walk as GetTestProcedures, reading
                // xmlnode_position after each call.
                var xpos0 = 0;
                var xdata = GetNode("texttemplate", ref returnValue, xpos0, 0);

                var xpos = this.xmlnode_position;

                while (xdata != null && xdata.Length > 0)
                {
                    var item = GetTextTemplateByXML(null, ref xdata);

                    if (item != null && item.ID > 0)
                    {
                        list.Add(item);
                    }

                    xpos0 = xpos + xdata.Length;

                    xdata = GetNode("texttemplate", ref returnValue, xpos0, 0);

                    xpos = this.xmlnode_position;

                }
            }

            return list;
        }
        
        /// <summary>
        /// Works like SetTestProcedures, but for text templates. It wraps each template's XML in
        /// DANTEST/TEXTTEMPLATES and passes it to SetCache with a URL built with the same keys and
        /// order as GetTextTemplates. It accepts any IList and returns -1 for null and 1 otherwise.
        /// </summary>
        public async Task<int> SetTextTemplates(System.Collections.Generic.IList<DTDBTextTemplate> list, int t, int t1, int type, int status, long cat, long cat1 = 0, int test = 0, int test1 = 0, int type1 = 0, int language = 0)
        {
            if (list == null)
            {
                return -1;
            }
            
            var xdata = "<DANTEST><TEXTTEMPLATES>";
            
            for (var i = 0; i < list.Count;i++)
            {
                var item = list[i];

                // An item without a positive ID adds only a newline.
                xdata += GetXMLByTextTemplate(item, 0, 3) + "\n";
                
            }

            xdata += "</TEXTTEMPLATES></DANTEST>";
        
            var sUrl = ServerUrl + "x_texttemplate.xml?";
            sUrl += await GetLoginStrAsync();
            sUrl += "&t=" + t.ToString();
            sUrl += "&t1=" + t1.ToString();
            
            sUrl += "&type=" + type.ToString();
            sUrl += "&status=" + status.ToString();
            sUrl += "&cat=" + cat.ToString();
            sUrl += "&cat1=" + cat1.ToString();
            sUrl += "&test=" + test.ToString();
            sUrl += "&test1=" + test1.ToString();
            sUrl += "&type1=" + type1.ToString();
            sUrl += "&language=" + language.ToString();

            SetCache(sUrl, ref xdata);

            return 1;
        }
        

        /// <summary>
        /// Returns -1 without a request when id is not positive. Otherwise it returns the result of
        /// SetStatus for that id, with the two fixed arguments shown.
        /// </summary>
        public async Task<int> DeleteTextTemplates(long id)
        {
           
            if (id <= 0)
            {
                return -1;
            }
            
            return await SetStatus(id, 145, 2);
        }


        /// <summary>
        /// Fills item, or a new template when item is null, from one texttemplate element and
        /// returns it. It returns null for null or empty text. Unlike the test procedure parser it
        /// does not cut the text at nested elements, so every field is read from the full text.
        /// </summary>
        public DTDBTextTemplate GetTextTemplateByXML(DTDBTextTemplate item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0)
            {
                return null;
            }

            if (item == null)
            {
                item = new DTDBTextTemplate();
            }
            
            item.name = GetParam("name", ref xdata);
            // Only &gt; in the name is turned back into >, and no other entity is converted. This
            // line requires GetParam to return a non-null string, since Replace is called on it
            // directly.
            item.name = item.name.Replace("&gt;", ">");


        item.id = DSConvert.ToInt64(GetParam("id", ref xdata));

            item.type = DSConvert.ToInt(GetNodeParam("type", "id", ref xdata));
            item.type1 = DSConvert.ToInt(GetNodeParam("type1", "id", ref xdata));
            item.test = DSConvert.ToInt(GetNodeParam("test", "id", ref xdata));
            item.test1 = DSConvert.ToInt(GetNodeParam("test1", "id", ref xdata));
            item.language = DSConvert.ToInt(GetNodeParam("language", "id", ref xdata));
            // nb is read as element content while the fields around it are id attributes. This
            // matches how GetXMLByTextTemplate writes it.
            item.nb = DSConvert.ToInt(GetNodeContent("nb", ref xdata));
            item.view_type = DSConvert.ToInt(GetNodeParam("view_type", "id", ref xdata));

            item.status = DSConvert.ToInt(GetNodeParam("status", "id", ref xdata));
            
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata));

            item.user = DSConvert.ToInt64(GetNodeParam("user", "id", ref xdata));
            item.cuser = DSConvert.ToInt64(GetNodeParam("cuser", "id", ref xdata));
            item.duser = DSConvert.ToInt64(GetNodeParam("duser", "id", ref xdata));
            
            item.description = GetNodeContent("description", ref xdata);
            
            item.title = GetNodeContent("title", ref xdata);

            // Here code comes from a code child element, whereas the test procedure parser reads
            // the code attribute.
            item.code = GetNodeContent("code", ref xdata);

            // As with test procedures, a category is set only for a positive id. A template passed
            // in keeps its earlier category objects otherwise.
            if (DSConvert.ToInt(GetNodeParam("cat", "id", ref xdata)) > 0)
            {
                DTDBTextTemplate cat_obj = new DTDBTextTemplate();
                
                cat_obj.id = DSConvert.ToInt64(GetNodeParam("cat", "id", ref xdata));
                
                cat_obj.name = GetNodeParam("cat", "name", ref xdata);
               
                item.cat_obj = cat_obj;
            }

            if (DSConvert.ToInt(GetNodeParam("cat1", "id", ref xdata)) > 0)
            {
                DTDBTextTemplate cat_obj = new DTDBTextTemplate();

                cat_obj.id = DSConvert.ToInt64(GetNodeParam("cat1", "id", ref xdata));

                cat_obj.name = GetNodeParam("cat1", "name", ref xdata);

                item.cat1_obj = cat_obj;
            }
            
            item.content = GetNodeContent("content", ref xdata);

            item.read_only = false;

            // Y and 1 both count as read-only. GetXMLByTextTemplate writes 1.
            if (GetNodeContent("read_only", ref xdata) == "Y" || GetNodeContent("read_only", ref xdata) == "1")
            {
                item.read_only = true;
            }
            
            item.params0 = GetNodeContent("params0", ref xdata);
            
            item.params1 = GetNodeContent("params1", ref xdata);
            
            return item;
        }
        
        /// <summary>
        /// Builds the XML for one text template with the same rule as GetXMLByTestProcedure: empty,
        /// zero and false fields are left out. It returns an empty string for a null item or a
        /// non-positive ID. content is wrapped in CDATA so markup inside it is not read as
        /// elements, while name, code and the other text fields are inserted exactly as they are.
        /// </summary>
        public string GetXMLByTextTemplate(DTDBTextTemplate item, int type, int type1)
        {
            string xdata = "";
            
            if (item == null || item.ID <= 0)
            {
                return xdata;
            }
            
            xdata = "<texttemplate id=\"" + item.id.ToString() + "\"" + " name=\"" + item.name + "\"" + " code=\"" + item.code + "\"" + ">\n";
                
            if (item.type != 0)
            {
                xdata += "<type id=\"" + item.type.ToString() + "\"></type>";
            }
                
            if (item.status != 0)
            {
                xdata += "<status id=\"" + item.status.ToString() + "\"></status>";
            }
                
            if (item.test != 0)
            {
                xdata += "<test id=\"" + item.test.ToString() + "\"></test>";
            }

            if (item.test1 != 0)
            {
                xdata += "<test1 id=\"" + item.test1.ToString() + "\"></test1>";
            }
            
            // This checks only for null. A cdate that converts to an empty string still writes an
            // empty cdate element.
            if (item.cdate != null)
            {
                xdata += "<cdate>" + (string)item.cdate + "</cdate>\n";
            }
            
            if (item.user != 0)
            {
                xdata += "<user id=\"" + item.user.ToString() + "\"></user>";
            }

            if (item.cuser != 0)
            {
                xdata += "<cuser id=\"" + item.cuser.ToString() + "\"></cuser>";
            }

            if (item.duser != 0)
            {
                xdata += "<duser id=\"" + item.duser.ToString() + "\"></duser>";
            }

            if ((item.code ?? "") != "")
            {
                xdata += "<code>" + item.code + "</code>\n";
            }
            
            if ((item.title ?? "") != "")
            {
                xdata += "<title>" + item.title + "</title>\n";
            }
            
            if ((item.description ?? "") != "")
            {
                xdata += "<description>" + item.description + "</description>\n";
            }
            
            if (item.cat_obj != null && item.cat_obj.id != 0)
            {
                xdata += "<cat id=\"" + item.cat_obj.id.ToString() + "\"></cat>\n";
            }

            if (item.cat1_obj != null && item.cat1_obj.id != 0)
            {
                xdata += "<cat1 id=\"" + item.cat1_obj.id.ToString() + "\"></cat1>\n";
            }

            if ((item.content ?? "") != "")
            {
                xdata += "<content><![CDATA[" + item.content + "]]></content>\n";
            }

            // read_only is written as 1 here, and false writes nothing.
            if (item.read_only)
            {
                xdata += "<read_only>1</read_only>\n";
            }

            if (item.language != 0)
            {
                xdata += "<language id=\"" + item.language.ToString() + "\"></language>";
            }

            if (item.view_type != 0)
            {
                xdata += "<view_type id=\"" + item.view_type.ToString() + "\"></view_type>";
            }

            if (item.nb != 0)
            {
                xdata += "<nb>" + item.nb.ToString() + "</nb>\n";
            }

            if ((item.params0 ?? "") != "")
            {
                xdata += "<params0>" + item.params0 + "</params0>\n";
            }

            if ((item.params1 ?? "") != "")
            {
                xdata += "<params1>" + item.params1 + "</params1>\n";
            }

            xdata += "</texttemplate>\n";
            
            return xdata;
        }

        /// <summary>
        /// Posts one template's fields to x_texttemplate_edit.xml as a form body and returns the
        /// template the server sends back, parsed with GetTextTemplateByXML. It returns null with
        /// the same error handling as the fetch methods. template must not be null, since its
        /// fields are read without a check.
        /// </summary>
        public async Task<DTDBTextTemplate> EditTextTemplate(DTDBTextTemplate template)
        {
            errorString = "";
            error = 0;
            string sUrl = ServerUrl + "x_texttemplate_edit.xml";

            string dataStr = "erttt=3535";
            
            dataStr += await GetLoginStrAsync();

            // Numeric fields are added as plain numbers. Text fields go through
            // DSConvert.UrlEncode, so characters such as & or = inside them do not break the body
            // into extra pairs.
            dataStr += "&id=" + template.id.ToString();
            dataStr += "&type=" + template.type.ToString();
            dataStr += "&type1=" + template.type1.ToString();
            dataStr += "&status=" + template.status.ToString();
            dataStr += "&cat=" + template.cat.ToString();
            dataStr += "&cat1=" + template.cat1.ToString();

            dataStr += "&name=" + DSConvert.UrlEncode(template.name);
            // The description is sent under the key descr.
            dataStr += "&descr=" + DSConvert.UrlEncode(template.description);

            dataStr += "&test=" + template.test.ToString();
            dataStr += "&test1=" + template.test1.ToString();
            dataStr += "&language=" + template.language.ToString();
            dataStr += "&nb=" + template.nb.ToString();
            dataStr += "&view_type=" + template.view_type.ToString();

            // read_only is always sent, as 1 or 0, so the server gets an explicit false rather
            // than a missing key.
            if (template.read_only)
            {
                dataStr += "&read_only=1";
            }
            else
            {
                dataStr += "&read_only=0";
            }

            dataStr += "&title=" + DSConvert.UrlEncode(template.title);
            dataStr += "&code=" + DSConvert.UrlEncode(template.code);
            
            dataStr += "&params0=" + DSConvert.UrlEncode(template.params0);
            dataStr += "&params1=" + DSConvert.UrlEncode(template.params1);
            
            // The content key is left out entirely when content is null. A non-null empty string
            // still sends the key.
            if (template.content != null)
            {
                dataStr += "&content=" + DSConvert.UrlEncode(template.content);
            }

            string returnValue = await ReadURLPost(sUrl, dataStr);

            if (returnValue == null || returnValue.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }

            if (checkForErrorByXML(ref returnValue) > 0)
            {
                return null;
            }

            // The first texttemplate element of the reply is parsed. If none is found and GetNode
            // gives null or empty text, the parser returns null.
            returnValue = this.GetNode("texttemplate", ref returnValue, 0, 0);

            return GetTextTemplateByXML(null, ref returnValue);
        }
    }
}
