namespace sellavio
{
    /// <summary>
    /// 显卡品牌，一台矿机的品牌用|=合并
    /// </summary>
    [System.Flags]
    public enum GpuBrand
    {
        cpu = 0,
        amd = 1,
        nvidia = 2,
    }

    /// <summary>
    /// 矿机系统
    /// </summary>
    public enum MinerSystem
    {
        sellavio,
        mos,
        hive,
    }
}
