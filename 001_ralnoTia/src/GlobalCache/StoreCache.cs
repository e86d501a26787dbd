namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// 门店信息
    /// </summary>
    public static class StoreCache
    {
        //商户ID
        public static string name,address,option,telphone,latitude,longitude,mid;

        //使用设备数量
        public static int station_num;
    }
}
