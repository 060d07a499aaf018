// The project's own server data classes (missing from the first commit, written from their
// callers). Member names are the JSON keys the server sends.
using System.Collections.Generic;

namespace CYDAVIK_Json
{
    /// <summary>
    /// {type, content}: type "success" or a failure kind; content is the text shown to the user.
    /// </summary>
    public class CYDAVIK_Message
    {
        public string type { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// {code, message, data}: code 1 is success.
    /// </summary>
    public class CYDAVIK_MessagePackage
    {
        public int code { get; set; }
        public CYDAVIK_Message message { get; set; }
        public string data { get; set; }
    }

    public class CYDAVIK_Member
    {
        public string username { get; set; }
        public string nick { get; set; }
        public string head { get; set; }
    }

    public class CYDAVIK_MemberPackage
    {
        public int code { get; set; }
        public CYDAVIK_Member data { get; set; }
    }

    /// <summary>
    /// A catalogue model; type 3 is an FBX zip, other types an OBJ zip at path.
    /// </summary>
    public class CYDAVIK_ModelData
    {
        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public string sn { get; set; }
        public string image { get; set; }
        public string mediumImage { get; set; }
        public string bundle { get; set; }
        public string path { get; set; }
    }

    public class CYDAVIK_ModelPackage
    {
        public int code { get; set; }
        public int total { get; set; }
        public List<CYDAVIK_ModelData> page { get; set; }
    }

    public class CYDAVIK_Product
    {
        public int id { get; set; }
        public string name { get; set; }
        public string sn { get; set; }
        public string image { get; set; }
        public string bundle { get; set; }
    }

    public class CYDAVIK_ProductsPackage
    {
        public int code { get; set; }
        public List<CYDAVIK_Product> page { get; set; }
    }

    /// <summary>
    /// A material: type "special" (effect) or "sound" (music), downloaded from path.
    /// </summary>
    public class CYDAVIK_Component
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string path { get; set; }
        public long fileSize { get; set; }
    }

    public class CYDAVIK_ComponentPackage
    {
        public CYDAVIK_Message message { get; set; }
        public List<CYDAVIK_Component> page { get; set; }
    }

    /// <summary>
    /// A hologram playlist entry. is_update marks an entry whose thumbnail (the first product's
    /// image) must be requested again.
    /// </summary>
    public class CYDAVIK_PlayListItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string remark { get; set; }
        public List<CYDAVIK_Product> product { get; set; }
        public List<CYDAVIK_Component> materials { get; set; }
        public bool is_update { get; set; }

        /// <summary>
        /// Takes the contents of a newer copy of this entry, keeping this object.
        /// </summary>
        public void Update(CYDAVIK_PlayListItem item)
        {
            name = item.name;
            remark = item.remark;
            product = item.product;
            materials = item.materials;
            is_update = true;
        }

        /// <summary>
        /// Takes the edited values; image is the new thumbnail the server made, which becomes the
        /// first product's image so the refreshed picture is matched to this entry.
        /// </summary>
        public void Update(string name, string remark, List<CYDAVIK_Component> materials, List<CYDAVIK_Product> product, string image)
        {
            this.name = name;
            this.remark = remark;
            this.materials = materials;
            this.product = product;
            if (!string.IsNullOrEmpty(image) && product != null && product.Count > 0)
            {
                product[0].image = image;
            }
            is_update = true;
        }
    }

    public class CYDAVIK_QHPackage
    {
        public CYDAVIK_Message message { get; set; }
        public int total { get; set; }
        public long currentPlayList { get; set; }
        public List<CYDAVIK_PlayListItem> page { get; set; }
    }

    /// <summary>
    /// {code, data}: code 1 is success, data the playlist's new image.
    /// </summary>
    public class CYDAVIK_ModifyImg
    {
        public int code { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// uri of the new package, its version number, and mask "1" for a forced update.
    /// </summary>
    public class CYDAVIK_VersionData
    {
        public string uri { get; set; }
        public int number { get; set; }
        public string mask { get; set; }
    }

    public class CYDAVIK_VersionPackage
    {
        public int code { get; set; }
        public CYDAVIK_VersionData data { get; set; }
    }

    /// <summary>
    /// Caches what the lists have loaded: models by id, and materials by type, then id. Entries
    /// keep the order they were first added; a known id keeps its first object.
    /// </summary>
    public class CYDAVIK_JsonDataManager
    {
        private static CYDAVIK_JsonDataManager s_instance;

        private Dictionary<int, CYDAVIK_ModelData> m_models = new Dictionary<int, CYDAVIK_ModelData>();
        private Dictionary<string, Dictionary<int, CYDAVIK_Component>> m_components = new Dictionary<string, Dictionary<int, CYDAVIK_Component>>();

        public static CYDAVIK_JsonDataManager Instance()
        {
            if (s_instance == null)
            {
                s_instance = new CYDAVIK_JsonDataManager();
            }
            return s_instance;
        }

        public void AddModelData(List<CYDAVIK_ModelData> models)
        {
            foreach (CYDAVIK_ModelData m in models)
            {
                if (m != null && !m_models.ContainsKey(m.id))
                {
                    m_models.Add(m.id, m);
                }
            }
        }

        public Dictionary<int, CYDAVIK_ModelData> GetModelDatas()
        {
            return m_models;
        }

        public void ClearModelData()
        {
            m_models.Clear();
        }

        public void AddComonpents(string type, List<CYDAVIK_Component> components)
        {
            Dictionary<int, CYDAVIK_Component> dic;
            if (!m_components.TryGetValue(type, out dic))
            {
                dic = new Dictionary<int, CYDAVIK_Component>();
                m_components.Add(type, dic);
            }
            foreach (CYDAVIK_Component c in components)
            {
                if (c != null && !dic.ContainsKey(c.id))
                {
                    dic.Add(c.id, c);
                }
            }
        }

        /// <summary>
        /// Null when nothing of this type was added.
        /// </summary>
        public Dictionary<int, CYDAVIK_Component> GetComonpents(string type)
        {
            Dictionary<int, CYDAVIK_Component> dic;
            m_components.TryGetValue(type, out dic);
            return dic;
        }

        /// <summary>
        /// Null for an unknown type or id.
        /// </summary>
        public CYDAVIK_Component GetComonpent(string type, int id)
        {
            Dictionary<int, CYDAVIK_Component> dic = GetComonpents(type);
            CYDAVIK_Component c = null;
            if (dic != null)
            {
                dic.TryGetValue(id, out c);
            }
            return c;
        }
    }
}
