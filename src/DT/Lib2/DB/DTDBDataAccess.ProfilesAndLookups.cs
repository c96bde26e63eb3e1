/*
 * Fetches user offline profiles, departments, educations, positions, advisers, professions,
 * places, sessions, tests and devices from the server as XML and turns them into DTDB objects. It
 * can also serialize user offline profiles back to XML for SetCache. Each fetch follows the same
 * path: reset error and errorString, build a URL from ServerUrl, an endpoint name, the string from
 * GetLoginStrAsync and the query arguments, then call ReadURL. An empty reply is treated as a
 * connection error, checkForErrorByXML screens the reply, and GetNode cuts out the element that a
 * matching ...ByXML parser reads. List methods walk repeated elements by offset using the shared
 * xmlnode_position field, and error and errorString describe only the most recent call on the
 * instance.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.DB
{
    public partial class DTDBDataAccess : DTObjectBase
    {
        /// <summary>
        /// Returns one profile, or null in three cases: an empty reply (error 1), a reply that
        /// checkForErrorByXML flags, or a reply with no userprofile element, because the parser
        /// returns null for null or empty input.
        /// </summary>
        public async Task<DTDBUserOfflineProfile> GetUserOfflineProfile(int t, int t1, long id)
        {
            // The reset comes first so that after a successful call error is 0 and errorString is
            // empty; callers that get null read these fields to tell a connection failure (error
            // 1) from a server-reported one.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            // The GetLoginStrAsync string comes before the query arguments, so with t=1, t1=2 and
            // id=57 the URL ends in "&t=1&t1=2&id=57" after the login parameters.
            URL = URL + "x_userprofile.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            // Only a null or zero-length reply counts as a connection failure; any other text,
            // even if it is not XML, goes on to checkForErrorByXML.
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            // A positive result means the reply reported an error, so the method returns null
            // without setting error itself.
            if (checkForErrorByXML(ref data) > 0) return null;
            // Narrows data to the first userprofile element, searching from offset 0, and the
            // narrowed string is what the parser reads.
            data = GetNode("userprofile", ref data, 0, 0);
            DTDBUserOfflineProfile item = GetUserOfflineProfileByXML(null, ref data);
            return item;
        }

        /// <summary>
        /// Returns null on failure but an empty list when the reply simply holds no userprofile
        /// elements, so callers must check for null separately from Count == 0.
        /// </summary>
        public async Task<DSArrayList<DTDBUserOfflineProfile>> GetUserOfflineProfiles(int t, int t1, int type, int status, long cat)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_userprofile.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&cat={4}", t, t1, type, status, cat);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBUserOfflineProfile> list = new DSArrayList<DTDBUserOfflineProfile>();
            // The loop keeps two offsets: xpos, where the next search starts, and curpos, where
            // the last node found begins.
            int xpos = 0;
            string xitem = GetNode("userprofile", ref data, xpos, 0);
            // curpos is captured right after GetNode, before the item parser runs, because parsers
            // in this class also call GetNode (for example the department address and session
            // tests) and could change xmlnode_position.
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBUserOfflineProfile item = GetUserOfflineProfileByXML(null, ref xitem);
                // Items whose ID is not positive are dropped without an error, so the list can be
                // shorter than the number of elements in the reply.
                if (item != null && item.ID > 0) list.Add(item);
                // Moves past the node just parsed: if it starts at offset 40 and is 120 characters
                // long, the next search starts at 160, and the loop ends when GetNode returns null
                // or an empty string.
                xpos = curpos + xitem.Length;
                xitem = GetNode("userprofile", ref data, xpos, 0);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// Builds the XML locally and passes it to SetCache instead of sending it over the network;
        /// returns -1 for a null list and 1 otherwise, including for an empty list.
        /// </summary>
        public async Task<int> SetUserOfflineProfiles(DSArrayList<DTDBUserOfflineProfile> list, int t, int t1, int type, int status, long cat)
        {
            if (list == null) return -1;
            // The items are wrapped in DANTEST and USERPROFILES root elements, so an empty list
            // yields just the two wrappers.
            string xml = "<DANTEST><USERPROFILES>";
            for (int i = 0; i < list.Count; i++)
            {
                DTDBUserOfflineProfile item = list[i];
                // An item that is null or has ID of 0 or less produces an empty string, so only a
                // newline is appended for it.
                xml += GetXMLByUserOfflineProfile(item, 0, 3) + "\n";
            }
            xml += "</USERPROFILES></DANTEST>";
            string URL = ServerUrl;
            // The URL is built as in GetUserOfflineProfiles, so for the same t, t1, type, status
            // and cat (and the same GetLoginStrAsync string) the XML is stored under the same
            // string a later read with those arguments requests.
            URL = URL + "x_userprofile.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&cat={4}", t, t1, type, status, cat);
            SetCache(URL, ref xml);
            return 1;
        }
        /// <summary>
        /// Fills the given item, or a new one when item is null, and returns null only for null or
        /// empty input; otherwise it returns the item even when none of the fields are present.
        /// </summary>
        public DTDBUserOfflineProfile GetUserOfflineProfileByXML(DTDBUserOfflineProfile item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBUserOfflineProfile();
            // id and name are read with GetParam, while the remaining fields come from child
            // elements, either an attribute read with GetNodeParam or the element text read with
            // GetNodeContent.
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.type = ToInt(GetNodeParam("type", "id", ref xdata));
            item.status = ToInt(GetNodeParam("status", "id", ref xdata));
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata));
            item.user = ToInt64(GetNodeParam("user", "id", ref xdata));
            item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata));
            item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata));
            item.description = GetNodeContent("description", ref xdata);
            item.title = GetNodeContent("title", ref xdata);
            item.code = GetNodeContent("code", ref xdata);
            // cat_obj is set only when the cat id parses above 0, so on a reused item with no
            // valid cat the earlier cat_obj is kept rather than cleared.
            if (ToInt(GetNodeParam("cat", "id", ref xdata)) > 0)
            {
                DTDBUserOfflineProfile cat = new DTDBUserOfflineProfile();
                cat.id = ToInt64(GetNodeParam("cat", "id", ref xdata));
                cat.name = GetNodeParam("cat", "name", ref xdata);
                item.cat_obj = cat;
            }
            item.password = GetNodeContent("password", ref xdata);
            item.account_type = GetNodeContent("account_type", ref xdata);
            item.logo = GetNodeContent("logo", ref xdata);
            item.signature = GetNodeContent("signature", ref xdata);
            item.name1 = GetNodeContent("name1", ref xdata);
            item.name2 = GetNodeContent("name2", ref xdata);
            item.data_folder = GetNodeContent("data_folder", ref xdata);
            item.organisation_name = GetNodeContent("organisation_name", ref xdata);
            // read_only is reset before the check so a reused item does not keep an earlier true;
            // only the exact text "Y" sets it, so "y" or "Yes" give false.
            item.read_only = false;
            if (GetNodeContent("read_only", ref xdata) == "Y") item.read_only = true;
            // The writer below emits params0, while other replies may carry params, so params0 is
            // read first and params is used when it is missing or empty.
            item.params0 = GetNodeContent("params0", ref xdata);
            if (string.IsNullOrEmpty(item.params0)) item.params0 = GetNodeContent("params", ref xdata);
            item.params1 = GetNodeContent("params1", ref xdata);
            return item;
        }
        /// <summary>
        /// Produces one userprofile element in the layout GetUserOfflineProfileByXML reads, or an
        /// empty string when item is null or its ID is not positive.
        /// </summary>
        public string GetXMLByUserOfflineProfile(DTDBUserOfflineProfile item, int type, int type1)
        {
            string xml = "";
            if (item != null && item.ID > 0)
            {
                // id and name go in attributes of the outer element, matching the GetParam calls
                // in the reader.
                xml += "<userprofile id=\"" + item.id + "\" name=\"" + item.name + "\">\n";
                xml += "<type id=\"" + item.type + "\"></type>";
                xml += "<status id=\"" + item.status + "\"></status>";
                // cdate is written through an explicit string conversion on its type, and the
                // reader turns it back with GetDateTime.
                xml += "<cdate>" + (string)item.cdate + "</cdate>\n";
                xml += "<user id=\"" + item.user + "\"></user>";
                xml += "<cuser id=\"" + item.cuser + "\"></cuser>";
                xml += "<duser id=\"" + item.duser + "\"></duser>";
                xml += "<password>" + item.password + "</password>\n";   
                xml += "<account_type>" + item.account_type + "</account_type>\n";
                xml += "<code>" + item.code + "</code>\n";
                xml += "<title>" + item.title + "</title>\n";
                xml += "<name1>" + item.name1 + "</name1>\n";
                xml += "<name2>" + item.name2 + "</name2>\n";
                xml += "<description>" + item.description + "</description>\n";
                // The cat element is written only for a non-null cat_obj with a non-zero id and
                // carries only the id attribute, so reading the output back into a new item leaves
                // cat_obj null when there is no cat.
                if (item.cat_obj!=null && item.cat_obj.id != 0)
                    xml += "<cat id=\"" + item.cat_obj.id + "\"></cat>\n";
                xml += "<logo>" + item.logo + "</logo>\n";
                xml += "<signature>" + item.signature + "</signature>\n";
                xml += "<data_folder>" + item.data_folder + "</data_folder>\n";
                xml += "<organisation_name>" + item.organisation_name + "</organisation_name>\n";
                // read_only is always written as Y or N, and the reader maps only Y to true.
                if (item.read_only) xml += "<read_only>Y</read_only>\n";
                else xml += "<read_only>N</read_only>\n";
                // Only params0 is written; the reader falls back to params only when params0 is
                // missing or empty.
                xml += "<params0>" + item.params0 + "</params0>\n";
                xml += "<params1>" + item.params1 + "</params1>\n";
                xml += "</userprofile>\n";
            }
            return xml;
        }
        // =====================================================
        // DEPARTMENT
        // =====================================================
        public async Task<DTDBDepartment> GetDepartment(int t, int t1, long id)
        {
            // Loads one department by id, with the same null-on-failure rules as
            // GetUserOfflineProfile and the department element cut out at offset 0.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_department.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("department", ref data, 0, 0);
            return GetDepartmentByXML(null, ref data);
        }
        /// <summary>
        /// Filters by type, status, cat and dt_organization; with dt_organization=9 the query ends
        /// in "&amp;cat=...&amp;dt_organization=9" in the order the format string lists them.
        /// </summary>
        public async Task<DSArrayList<DTDBDepartment>> GetDepartments(int t, int t1, int type, int status, long cat, long dt_organization)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_department.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&cat={4}&dt_organization={5}", 
                                                                                        t, t1, type,status, cat, dt_organization);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            // Returns null for a failed reply and an empty list when no department elements are
            // found, as in the profile list.
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBDepartment> list = new DSArrayList<DTDBDepartment>();
            int xpos = 0;
            string xitem = GetNode("department", ref data, xpos, 0);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBDepartment item = GetDepartmentByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("department", ref data, xpos, 0);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// Unlike the profile parser, code is read from an attribute with GetParam here, and a
        /// separate code1 comes from child text.
        /// </summary>
        public DTDBDepartment GetDepartmentByXML(DTDBDepartment item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBDepartment();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.type = ToInt(GetNodeParam("type", "id", ref xdata));
            item.status = ToInt(GetNodeParam("status", "id", ref xdata));
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata));
            item.user = ToInt64(GetNodeParam("user", "id", ref xdata));
            item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata));
            item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata));
            item.description = GetNodeContent("description", ref xdata);
            item.description1 = GetNodeContent("description1", ref xdata);
            item.code1 = GetNodeContent("code1", ref xdata);
            // organization_obj is always replaced with a new object, even when no organization
            // element is present, so callers cannot test it for null to detect a missing
            // organization.
            DTDBOrganization organisation = new DTDBOrganization();
            organisation.id = ToInt64(GetNodeParam("organization", "id", ref xdata));
            organisation.name = GetNodeParam("organization", "name", ref xdata);
            organisation.code = GetNodeParam("organization", "code", ref xdata);
            item.organization_obj = organisation;
            item.nb_employees = ToInt(GetNodeContent("nb_employees", ref xdata));
            // The addressbook search starts at offset 0 of the department's own text, and this
            // nested GetNode is one reason the list loops capture xmlnode_position before parsing.
            string str_address = GetNode("addressbook", ref xdata, 0, 0);
            item.address_obj = GetAddressByXML(null, ref str_address);
            return item;
        }
        // =====================================================
        // EDUCATION
        // =====================================================
        public async Task<DTDBEducation> GetEducation(int t, int t1, long id)
        {
            // Loads one education entry by id, following the same error and null rules as the
            // other single-item fetches.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_education.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("education", ref data, 0, 0);
            return GetEducationByXML(null, ref data);
        }
        /// <summary>
        /// The level string is placed into the query unchanged, and a null level formats as an
        /// empty value, giving "&amp;level=".
        /// </summary>
        public async Task<DSArrayList<DTDBEducation>> GetEducations(int t, int t1, string level)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_education.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&level={2}", t, t1, level);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBEducation> list = new DSArrayList<DTDBEducation>();
            int xpos = 0;
            // This list passes 1 as GetNode's last argument where the single-item fetch passes 0;
            // the call inside the loop passes the same 1 and must stay in step with this one.
            string xitem = GetNode("education", ref data, xpos, 1);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBEducation item = GetEducationByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("education", ref data, xpos, 1);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// Reads only id, name and code from attributes and description and level from child text;
        /// the remaining fields of the item are left untouched.
        /// </summary>
        public DTDBEducation GetEducationByXML(DTDBEducation item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBEducation();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.description = GetNodeContent("description", ref xdata);
            item.level = GetNodeContent("level", ref xdata);
            return item;
        }
        // =====================================================
        // POSITION
        // =====================================================
        public async Task<DTDBPosition> GetPosition(int t, int t1, long id)
        {
            // Loads one position by id; the position element is cut out at offset 0 before
            // parsing.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_position.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("position", ref data, 0, 0);
            return GetPositionByXML(null, ref data);
        }
        /// <summary>
        /// Filters by type, status and dt_organization; unlike departments there is no cat argument
        /// in the query.
        /// </summary>
        public async Task<DSArrayList<DTDBPosition>> GetPositions(int t, int t1, int type, int status, long dt_organization)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_position.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&dt_organization={4}", 
                                                                        t, t1, type, status,  dt_organization);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBPosition> list = new DSArrayList<DTDBPosition>();
            int xpos = 0;
            // Like the education list, this one passes 1 as GetNode's last argument in both the
            // first call and the loop call.
            string xitem = GetNode("position", ref data, xpos, 1);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBPosition item = GetPositionByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("position", ref data, xpos, 1);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// organization_obj is always a new object built from the organization element's id, name
        /// and code attributes, whether or not that element exists.
        /// </summary>
        public DTDBPosition GetPositionByXML(DTDBPosition item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBPosition();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.description = GetNodeContent("description", ref xdata);
            DTDBOrganization organisation = new DTDBOrganization();
            organisation.id = ToInt64(GetNodeParam("organization", "id", ref xdata));
            organisation.name = GetNodeParam("organization", "name", ref xdata);
            organisation.code = GetNodeParam("organization", "code", ref xdata);
            item.organization_obj = organisation;
            return item;
        }
        // =====================================================
        // ADVISER
        // =====================================================
        public async Task<DTDBAdviser> GetAdviser(int t, int t1, long id)
        {
            // Loads one adviser by id; the reply element is named dt_adviser, not adviser, and the
            // list method searches for the same name.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_adviser.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("dt_adviser", ref data, 0, 0);
            return GetAdviserByXML(null, ref data);
        }
        /// <summary>
        /// Filters by type, status and dt_organization with the same query layout as GetPositions,
        /// but on the x_adviser.xml endpoint.
        /// </summary>
        public async Task<DSArrayList<DTDBAdviser>> GetAdvisers(int t, int t1, int type, int status, long dt_organization)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_adviser.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&dt_organization={4}",
                                                                        t, t1, type, status, dt_organization);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBAdviser> list = new DSArrayList<DTDBAdviser>();
            int xpos = 0;
            // The adviser list passes 0 as GetNode's last argument, like the profile, department
            // and session lists.
            string xitem = GetNode("dt_adviser", ref data, xpos, 0);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBAdviser item = GetAdviserByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("dt_adviser", ref data, xpos, 0);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// Fills the same fields as the position parser: id, name and code from attributes,
        /// description from child text and a new organization_obj every time.
        /// </summary>
        public DTDBAdviser GetAdviserByXML(DTDBAdviser item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBAdviser();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.description = GetNodeContent("description", ref xdata);
            DTDBOrganization organisation = new DTDBOrganization();
            organisation.id = ToInt64(GetNodeParam("organization", "id", ref xdata));
            organisation.name = GetNodeParam("organization", "name", ref xdata);
            organisation.code = GetNodeParam("organization", "code", ref xdata);
            item.organization_obj = organisation;
            return item;
        }
        // =====================================================
        // Profession
        // =====================================================
        public async Task<DTDBProfession> GetProfession(int t, int t1, long id)
        {
            // Loads one profession by id and returns null under the same rules as the other
            // single-item fetches.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_profession.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("profession", ref data, 0, 0);
            return GetProfessionByXML(null, ref data);
        }
        /// <summary>
        /// Takes only t and t1, so the query has no filters beyond them.
        /// </summary>
        public async Task<DSArrayList<DTDBProfession>> GetProfessions(int t, int t1)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_profession.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}", t, t1);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBProfession> list = new DSArrayList<DTDBProfession>();
            int xpos = 0;
            // The profession list passes 1 as GetNode's last argument in both calls of the loop.
            string xitem = GetNode("profession", ref data, xpos, 1);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBProfession item = GetProfessionByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("profession", ref data, xpos, 1);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// Reads only id, name, code and description; a profession has no type, status or
        /// organization here.
        /// </summary>
        public DTDBProfession GetProfessionByXML(DTDBProfession item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBProfession();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.description = GetNodeContent("description", ref xdata);
            return item;
        }
        // =====================================================
        // Place
        // =====================================================
        public async Task<DTDBPlace> GetPlace(int t, int t1, long id)
        {
            // Loads one place by id, with the place element cut out at offset 0 before parsing.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_place.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("place", ref data, 0, 0);
            return GetPlaceByXML(null, ref data);
        }
        /// <summary>
        /// Filters by type, status and cat using the same query layout as GetUserOfflineProfiles,
        /// but on the x_place.xml endpoint.
        /// </summary>
        public async Task<DSArrayList<DTDBPlace>> GetPlaces(int t, int t1, int type, int status, long cat)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_place.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&cat={4}", t, t1, type, status, cat);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBPlace> list = new DSArrayList<DTDBPlace>();
            int xpos = 0;
            // The place list passes 1 as GetNode's last argument in both calls of the loop.
            string xitem = GetNode("place", ref data, xpos, 1);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBPlace item = GetPlaceByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("place", ref data, xpos, 1);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// cat is stored here as a plain long taken from the cat element's id attribute, not as a
        /// nested object as on profiles.
        /// </summary>
        public DTDBPlace GetPlaceByXML(DTDBPlace item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBPlace();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.type = ToInt(GetNodeParam("type", "id", ref xdata));
            item.status = ToInt(GetNodeParam("status", "id", ref xdata));
            item.cat = ToInt64(GetNodeParam("cat", "id", ref xdata));
            item.description = GetNodeContent("description", ref xdata);
            return item;
        }
        // =====================================================
        // SESSION
        // =====================================================
        public async Task<DTDBSession> GetSession(int t, int t1, long id)
        {
            // Loads one session by id; the reply element is named dt_session, and the session
            // parser also reads the tests nested inside it.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_session.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("dt_session", ref data, 0, 0);
            return GetSessionByXML(null, ref data);
        }
        /// <summary>
        /// The URL's parameter order differs from the method's: GetSessions(1, 2, 0, 0, 10, 5, 3,
        /// 4) yields "&amp;dt_patient=10&amp;dt_organization=3&amp;dt_department=4&amp;test=5",
        /// because test is the last format placeholder.
        /// </summary>
        public async Task<DSArrayList<DTDBSession>> GetSessions(int t, int t1, int type, int status, long dt_patient, int test, long dt_organization, long dt_department)
        {
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_session.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&type={2}&status={3}&dt_patient={4}&dt_organization={5}&dt_department={6}&test={7}", 
                                                                        t, t1, type, status, dt_patient, dt_organization, dt_department, test);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            DSArrayList<DTDBSession> list = new DSArrayList<DTDBSession>();
            int xpos = 0;
            string xitem = GetNode("dt_session", ref data, xpos, 0);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                // Each session parser call runs its own GetNode loop for tests, which is why
                // curpos was captured before this call.
                DTDBSession item = GetSessionByXML(null, ref xitem);
                if (item != null && item.ID > 0) list.Add(item);
                xpos = curpos + xitem.Length;
                xitem = GetNode("dt_session", ref data, xpos, 0);
                curpos = xmlnode_position;
            }
            return list;
        }
        /// <summary>
        /// Builds the session, new organization, department and patient objects, and a test list;
        /// those three objects are always created, even when their elements are missing.
        /// </summary>
        public DTDBSession GetSessionByXML(DTDBSession item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBSession();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.type = ToInt(GetNodeParam("type", "id", ref xdata));
            item.status = ToInt(GetNodeParam("status", "id", ref xdata));
            item.cdate = GetDateTime(GetNodeContent("cdate", ref xdata));
            item.user = ToInt64(GetNodeParam("user", "id", ref xdata));
            item.cuser = ToInt64(GetNodeParam("cuser", "id", ref xdata));
            item.duser = ToInt64(GetNodeParam("duser", "id", ref xdata));
            item.description = GetNodeContent("description", ref xdata);
            item.code1 = GetNodeContent("code1", ref xdata);
            DTDBOrganization organisation = new DTDBOrganization();
            organisation.id = ToInt64(GetNodeParam("organization", "id", ref xdata));
            organisation.name = GetNodeParam("organization", "name", ref xdata);
            organisation.code = GetNodeParam("organization", "code", ref xdata);
            item.organization_obj = organisation;
            DTDBDepartment department = new DTDBDepartment();
            department.id = ToInt64(GetNodeParam("department", "id", ref xdata));
            department.name = GetNodeParam("department", "name", ref xdata);
            department.code = GetNodeParam("department", "code", ref xdata);
            item.department_obj = department;
            DTDBPatient patient = new DTDBPatient();
            patient.id = ToInt64(GetNodeParam("patient", "id", ref xdata));
            patient.name = GetNodeParam("patient", "name", ref xdata);
            patient.code = GetNodeParam("patient", "code", ref xdata);
            item.patient_obj = patient;
            // Test
            DSArrayList<DTDBTest> test = new DSArrayList<DTDBTest>();
            int xpos = 0;
            // The test search runs over the session's own text with offsets relative to it, so
            // tests from other sessions in the reply are never picked up.
            string xitem = GetNode("test", ref xdata, xpos, 0);
            int curpos = xmlnode_position;
            while (xitem != null && xitem.Length > 0)
            {
                DTDBTest titem = GetTestByXML(null, ref xitem);
                if (titem != null && titem.ID > 0) test.Add(titem);
                // Same offset step as the outer list loops: a test at offset 300 that is 80
                // characters long moves the next search to 380.
                xpos = curpos + xitem.Length;
                xitem = GetNode("test", ref xdata, xpos, 0);
                curpos = xmlnode_position;
            }
            item.test_list = test;
            return item;
        }
        /// <summary>
        /// Reads id, name and code from attributes, type and status from child id attributes, and
        /// description from child text; returns null only for null or empty input.
        /// </summary>
        public DTDBTest GetTestByXML(DTDBTest item, ref string xdata)
        {
            if (xdata == null || xdata.Length <= 0) return null;
            if (item == null) item = new DTDBTest();
            item.name = GetParam("name", ref xdata);
            item.id = ToInt64(GetParam("id", ref xdata));
            item.code = GetParam("code", ref xdata);
            item.type = ToInt(GetNodeParam("type", "id", ref xdata));
            item.status = ToInt(GetNodeParam("status", "id", ref xdata));
            item.description = GetNodeContent("description", ref xdata);
            return item;
        }
        // =====================================================
        // Device
        // =====================================================
        public async Task<DTDBDevice> GetDevice(int t, int t1, long id)
        {
            // Loads one device by id with the same error and null rules as the other single-item
            // fetches, cutting out the device element at offset 0 before parsing.
            errorString = "";
            error = 0;
            string URL = ServerUrl;
            URL = URL + "x_device.xml?" + await GetLoginStrAsync() + string.Format("&t={0}&t1={1}&id={2}", t, t1, id);
            string data = await ReadURL(URL);
            if (data == null || data.Length <= 0)
            {
                errorString = "Internet Connection Error";
                error = 1;
                return null;
            }
            if (checkForErrorByXML(ref data) > 0) return null;
            data = GetNode("device", ref data, 0, 0);
            return GetDeviceByXML(null, ref data);
        }
    }
}
