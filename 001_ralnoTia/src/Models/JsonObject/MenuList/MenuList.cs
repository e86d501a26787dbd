using System;
using System.Collections.Generic;

namespace ralnoTia.Models.JsonObject.MenuList
{
    /// <summary>
    /// 菜单数据
    /// </summary>
    public class Data
    {
        /// <summary>
        /// 商店税收列表
        /// </summary>
        public List<StoreTaxList> storeTaxList { get; set; }

        /// <summary>
        /// 商店打印机列表 
        /// </summary>
        public List<StorePrinterList> storePrinterList { get; set; }

        /// <summary>
        /// 菜单-打印机列表
        /// </summary>
        public List<MenuItemToPrinter> menuItemToPrinters { get; set; }

        /// <summary>
        /// 菜单分组列表
        /// </summary>
        public List<MenuGroup> MenuGroup { get; set; }
         
        /// <summary>
        /// 菜单分类列表
        /// </summary>
        public List<MenuCategory> MenuCategory { get; set; }

        /// <summary>
        /// 菜单列表
        /// </summary>
        public List<MenuItem> MenuItem { get; set; }

        /// <summary>
        /// 菜单变化列表
        /// </summary>
        public List<MenuItemVariant> MenuItemVariants { get; set; }

        /// <summary>
        /// 菜单修改分类列表
        /// </summary>
        public List<MenuModifyCategory> MenuModifyCategory { get; set; }

        /// <summary>
        /// 菜单修改项目列表
        /// </summary>
        public List<MenuModifyItem> MenuModifyItem { get; set; }

        /// <summary>
        /// 菜单部分列表
        /// </summary>
        public List<MenuSection> MenuSection { get; set; }

        /// <summary>
        /// 菜单分类与项目链接
        /// </summary>
        public List<MenuCategoryToItem> MenuCategoryToItem { get; set; }

        /// <summary>
        /// 菜单分类与修改链接
        /// </summary>
        public List<MenuCategoryToModify> MenuCategoryToModify { get; set; }

        /// <summary>
        /// 菜单项与修改项链接
        /// </summary>
        public List<MenuItemToModify> MenuItemToModify { get; set; }

        /// <summary>
        /// 菜单项与菜单节链接
        /// </summary>
        public List<MenuItemToSection> MenuItemToSection { get; set; }

        /// <summary>
        /// 菜单节与菜单项链接
        /// </summary>
        public List<MenuSectionItem> MenuSectionItem { get; set; }

        /// <summary>
        /// 菜单节和修改之间的链接
        /// </summary>
        public List<MenuSectionModify> MenuSectionModify { get; set; }
    }

    /// <summary>
    ///  菜单分类
    /// </summary>
    public class MenuCategory
    {
        ///<summary>
        /// 菜单分类ID
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; }
        ///<summary>
        /// 关联ID
        ///</summary>
        public int? ref_id { get; set; }
        ///<summary>
        /// 菜单分组的ID
        ///</summary>
        public uint? group_id { get; set; }
        ///<summary>
        /// 分类名
        ///</summary>
        public string name { get; set; }
        ///<summary>
        /// 排序
        ///</summary>
        public int? sort { get; set; }
        ///<summary>
        /// 就餐时间显示
        ///</summary>
        public Int16? is_dining_time_display { get; set; }
        ///<summary>
        /// 分类描述
        ///</summary>
        public string description { get; set; }
        ///<summary>
        /// 状态（默认1:激活; 0:停用,前端显示的状态）
        ///</summary>
        public SByte status { get; set; }
        /// <summary>
        /// DateTime is a non-nullable value type, so a feed row that sends null here fails
        /// deserialization in Newtonsoft.Json instead of yielding an empty value; the same holds
        /// for every created_at and updated_at pair in this file.
        /// </summary>
        public DateTime created_at { get; set; }
        /// <summary>
        /// When the field is absent rather than null, it stays DateTime.MinValue, which cannot be
        /// told apart from a real timestamp without checking for that value.
        /// </summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    ///  菜单分类与菜单项的链接
    /// </summary>
    public class MenuCategoryToItem
    {
        ///<summary>
        /// 菜单分类与项目链接ID
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; }
        ///<summary>
        /// 外键：分类ID
        ///</summary>
        public int category_id { get; set; }
        ///<summary>
        /// 外键：菜单项ID
        ///</summary>
        public int item_id { get; set; }
        ///<summary>
        /// 排序
        ///</summary>
        public Int32 sort { get; set; }
        /// <summary>
        /// These link rows carry no status field, so whether a category still shows an item has to
        /// be judged from the category and item rows themselves.
        /// </summary>
        public DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types: an explicit null in the JSON
        /// fails deserialization of the whole payload.
        /// </summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单分类和项目修改之间的链接
    /// </summary>
    public class MenuCategoryToModify
    {
        ///<summary>
        /// 菜单分类与项目链接ID
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; } 
        ///<summary>
        /// 外键：菜单分类表
        ///</summary>
        public int category_id { get; set; }
        ///<summary>
        /// 外键：修改项表（菜单项模块控制）
        ///</summary>
        public int modify_id { get; set; }
        ///<summary>
        /// 是否选中; 0 false, 1 true
        ///</summary>
        public Int16? selected { get; set; }
        ///<summary>
        /// 模块排序
        ///</summary>
        public Int32? sort { get; set; }
        ///<summary>
        /// 创建时间
        ///</summary>
        public DateTime created_at { get; set; }
        ///<summary>
        /// 更新时间
        ///</summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单分组
    /// </summary>
    public class MenuGroup
    {
        /// <summary>
        /// 菜单分组ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 store_id { get; set; }
        /// <summary>
        /// 关联ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int? sort { get; set; }
        /// <summary>
        /// 用餐时间显示
        /// </summary>
        public Int16? is_dining_time_display { get; set; }
        /// <summary>
        /// 状态（1:激活; 0:停用）
        /// </summary>
        public SByte? status { get; set; }
        /// <summary>
        /// MenuGroup.status is nullable while MenuCategory.status is not, so a null status is
        /// accepted for a group but fails deserialization for a category.
        /// </summary>
        public DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types.
        /// </summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单项
    /// </summary>
    public class MenuItem
    {
        ///<summary>
        /// 菜单表ID，唯一
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; }
        ///<summary>
        /// 关联ID
        ///</summary>
        public int? ref_id { get; set; }
        ///<summary>
        /// 菜单显示名称
        ///</summary>
        public string name { get; set; }
        ///<summary>
        /// 菜单基础价格
        ///</summary>
        public decimal price { get; set; }
        ///<summary>
        /// 菜单类型，用于多菜单功能（如：午餐、晚餐、饮品）
        ///</summary>
        public int? menu_type { get; set; }
        ///<summary>
        /// 物品类型（与item_types表关联）
        ///</summary>
        public byte item_type { get; set; }
        ///<summary>
        /// 排序
        ///</summary>
        public int? sort { get; set; }
        ///<summary>
        /// 税费组ID，集合类型（如：1|5|8）
        ///</summary>
        public string tax { get; set; }
        ///<summary>
        /// 是否应用税费
        ///</summary>
        public byte? is_taxable { get; set; }
        ///<summary>
        /// 物品是否有多规格变体
        ///</summary>
        public SByte? has_variants { get; set; }
        ///<summary>
        /// 辛辣度:1,2,3,4,5
        ///</summary>
        public Int16? spicy { get; set; }
        ///<summary>
        /// 是否是推荐菜单
        ///</summary>
        public Int16? is_recommend { get; set; }
        ///<summary>
        /// 菜单图标地址
        ///</summary>
        public string icon { get; set; }
        ///<summary>
        /// 菜单描述
        ///</summary>
        public object description { get; set; }
        ///<summary>
        /// 是否启用库存管理
        ///</summary>
        public Int16? is_inventory { get; set; }
        ///<summary>
        /// 库存数量
        ///</summary>
        public int? quantity { get; set; }
        ///<summary>
        /// 是否沽清;1:是,0:否,前端显示厨房已售罄
        ///</summary>
        public Int16? out_of_stock { get; set; }
        ///<summary>
        /// 菜单状态（1:激活; 0:停用）
        ///</summary>
        public SByte? status { get; set; }
        /// <summary>
        /// MenuItem.description is typed object, so Newtonsoft.Json fills it with a string, a
        /// JToken or null depending on the JSON; callers must check its runtime type before using
        /// it as text.
        /// </summary>
        public DateTime created_at { get; set; }
        /// <summary>
        /// tax is a pipe-separated string of tax ids such as "1|5|8", to be split on '|' and
        /// matched against StoreTaxList.id; an empty or null string means no tax ids.
        /// </summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单项目和菜单修改之间的链接
    /// </summary>
    public class MenuItemToModify
    {
        ///<summary>
        /// 菜单项与菜单修改链接ID
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; }
        ///<summary>
        /// 外键：菜单项表
        ///</summary>
        public int item_id { get; set; }
        ///<summary>
        /// 外键：修改项表
        ///</summary>
        public int modify_id { get; set; }
        ///<summary>
        /// 是否选中; 0 false, 1 true
        ///</summary>
        public Int16? selected { get; set; }
        ///<summary>
        /// 菜单部分排序
        ///</summary>
        public Int32? sort { get; set; }
        /// <summary>
        /// selected is nullable, so a missing value must be treated separately from 0, which means
        /// not selected.
        /// </summary>
        public DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types.
        /// </summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    ///  菜单项和菜单节之间的链接
    /// </summary>
    public class MenuItemToSection
    {
        ///<summary>
        /// 菜单项与菜单部分链接ID
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; }
        ///<summary>
        /// 外键：菜单表（菜单分类模块控制）
        ///</summary>
        public int item_id { get; set; }
        ///<summary>
        /// 外键：菜单部分表
        ///</summary>
        public int section_id { get; set; }
        ///<summary>
        /// 最小数字
        ///</summary>
        public Int32? min { get; set; }
        ///<summary>
        /// 最大数字
        ///</summary>
        public Int32? max { get; set; }
        ///<summary>
        /// 是否重复选择; 0 false, 1 true
        ///</summary>
        public Int16? is_duplicate { get; set; }
        ///<summary>
        /// 多选; 0 false, 1 true
        ///</summary>
        public Int16? is_multiple_select { get; set; }
        ///<summary>
        /// 模块排序
        ///</summary>
        public Int32 sort { get; set; }
        ///<summary>
        /// 创建时间
        ///</summary>
        public DateTime created_at { get; set; }
        ///<summary>
        /// 更新时间
        ///</summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单项变化
    /// </summary>
    public class MenuItemVariant
    {
        ///<summary>
        /// 菜单变化表ID，唯一
        ///</summary>
        public int id { get; set; }
        ///<summary>
        /// 商户ID
        ///</summary>
        public int merchant_id { get; set; }
        ///<summary>
        /// 门店ID
        ///</summary>
        public Int32 store_id { get; set; }
        ///<summary>
        /// 关联ID
        ///</summary>
        public int? ref_id { get; set; }
        ///<summary>
        /// 菜单表ID（菜单修改模块控制）
        ///</summary>
        public int item_id { get; set; }
        ///<summary>
        /// 菜单变化类型，如大（Large）或小（Small）
        ///</summary>
        public string name { get; set; }
        ///<summary>
        /// 菜单变化的价格
        ///</summary>
        public decimal price { get; set; }
        ///<summary>
        /// 菜单变化的顺序
        ///</summary>
        public int sort { get; set; }
        /// <summary>
        /// Variant price is a full decimal price of its own, not a delta; item_id ties it to
        /// MenuItem.id, and has_variants on the item says whether to look here.
        /// </summary>
        public DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types.
        /// </summary>
        public DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单修改类别
    /// </summary>
    public class MenuModifyCategory
    {
        /// <summary>
        /// 菜单修改类型ID，唯一
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 store_id { get; set; }
        /// <summary>
        /// 关联ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 修改类型名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public object sort { get; set; }
        /// <summary>
        /// 状态（1:激活; 0:停用）
        /// </summary>
        public short status { get; set; }
        /// <summary>
        /// sort is typed object here, unlike the int sort on the other types, so comparing or
        /// ordering by it needs an explicit conversion first.
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// status is a non-nullable short, so a null status in the JSON fails deserialization of
        /// the whole menu payload.
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    ///  菜单修改项目
    /// </summary>
    public class MenuModifyItem
    {
        /// <summary>
        /// 菜单修改项ID，唯一
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 store_id { get; set; }
        /// <summary>
        /// 关联ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 菜单修改项类型的ID
        /// </summary>
        public uint category_id { get; set; }
        /// <summary>
        /// 修改项名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 修改项加价金额
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int? sort { get; set; }
        /// <summary>
        /// 状态（1:激活; 0:停用）
        /// </summary>
        public short? status { get; set; }
        /// <summary>
        /// category_id is uint while MenuModifyCategory.id is int, so joining the two needs a cast;
        /// a negative id cannot be held here.
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// price is the amount added when this modifier is chosen, per the summary above.
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单部分
    /// </summary>
    public class MenuSection
    {
        /// <summary>
        /// 菜单部分ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 store_id { get; set; }
        /// <summary>
        /// 关联ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 菜单部分名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 菜单部分备注
        /// </summary>
        public string notes { get; set; }
        /// <summary>
        /// 状态（1:激活; 0:停用）
        /// </summary>
        public short status { get; set; }

        /// <summary>
        /// Unlike the link types, MenuSection.sort and status are both non-nullable, so nulls in
        /// those fields fail deserialization.
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types.
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单节点
    /// </summary>
    public class MenuSectionItem
    {
        /// <summary>
        /// 菜单节ID（菜单项模块控制）
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 store_id { get; set; }
        /// <summary>
        /// 外键：菜单项表
        /// </summary>
        public int item_id { get; set; }
        /// <summary>
        /// 外键：菜单节表
        /// </summary>
        public int section_id { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 价格是否启用
        /// </summary>
        public short? price_active { get; set; }
        /// <summary>
        /// 模块排序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 状态（默认1:激活; 0:停用,前端显示的状态）
        /// </summary>
        public short? status { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单部分和菜单修改之间的链接
    /// </summary>
    public class MenuSectionModify
    {
        /// <summary>
        /// 菜单节ID（菜单修改模块控制）
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 store_id { get; set; }
        /// <summary>
        /// 外键：菜单修改表
        /// </summary>
        public int item_id { get; set; }
        /// <summary>
        /// 外键：菜单部分表
        /// </summary>
        public int section_id { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 价格是否启用
        /// </summary>
        public short? price_active { get; set; }
        /// <summary>
        /// 模块排序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 状态（默认1:激活; 0:停用,前端显示的状态）
        /// </summary>
        public short? status { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 商店打印机
    /// </summary>
    public class StorePrinterList
    {
        /// <summary>
        /// 打印机ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int store_id { get; set; }
        /// <summary>
        /// 关联ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Printer ids here are the targets of MenuItemToPrinter.printer_id.
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types.
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 菜单-打印机列表
    /// </summary>
    public class MenuItemToPrinter
    {
        /// <summary>
        /// 菜单项与打印机桥接表ID
        /// </summary>
        public  int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int store_id { get; set; }
        /// <summary>
        /// 关联ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 菜单项ID
        /// </summary>
        public int item_id { get; set; }
        /// <summary>
        /// 打印机ID
        /// </summary>
        public int printer_id { get; set; }
        /// <summary>
        /// 排序规则
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// One item may map to several printers; sort orders those rows for the same item_id.
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// Same non-nullable DateTime rule as the other feed types.
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// 商店税收列表
    /// </summary>
    public class StoreTaxList
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public int merchant_id { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public  int store_id { get; set; }
        /// <summary>
        /// 引用ID
        /// </summary>
        public int? ref_id { get; set; }
        /// <summary>
        /// 税收名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 税收的百分比
        /// </summary>
        public string tax { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public System.DateTime created_at { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public System.DateTime updated_at { get; set; }
    }

    /// <summary>
    /// Top-level envelope for the online menu response; data is only meaningful when success is
    /// true, and otherwise code and message carry the reason.
    /// </summary>
    public class OnlineMenuModel
    {
        /// <summary>
        /// A missing "success" field deserializes as false, the bool default.
        /// </summary>
        public bool success { get; set; }
        public int code { get; set; }
        public string locale { get; set; }
        public string message { get; set; }
        /// <summary>
        /// data and each of its lists stay null when absent from the JSON, so callers must
        /// null-check before iterating.
        /// </summary>
        public Data data { get; set; }
    }
}
