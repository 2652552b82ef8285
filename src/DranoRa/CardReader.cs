namespace DranoRa
{
    /// <summary>
    /// 新版接口
    /// 调用读卡服务方法
    /// </summary>
    public class CardReader
    {
        /// <summary>
        /// 打开设备
        /// </summary>
        public string SDT_OpenReader()
        {
            // Opening the device is delegated entirely to the card reader service, and its result
            // string is passed back to the caller unchanged.
            return IdCard.CardReaderService.OpenReader();
        }

        /// <summary>
        /// 读卡
        /// </summary>
        /// <param name="zpFormat">照片格式</param>
        public string SDT_ReadCard(string zpFormat)
        {
            // The photo format is passed through as given; this wrapper does no checking of empty
            // or null values.
            return IdCard.CardReaderService.ReadCard(zpFormat);
        }

        /// <summary>
        /// 读卡，照片保存为bmp格式
        /// </summary>
        public string SDT_ReadCard()
        {
            // This overload fixes the photo format to bmp, so both ReadCard overloads go through
            // the same service call.
            return IdCard.CardReaderService.ReadCard("bmp");
        }

        /// <summary>
        /// 接口检查
        /// </summary>
        public string SDT_Check(){
            return IdCard.CardReaderService.CheckCard();
        }


        /// <summary>
        /// 关闭设备
        /// </summary>
        public string SDT_CloseReader()
        {
            return IdCard.CardReaderService.CloseReader();
        }

        /// <summary>
        /// 清除指定格式文件
        /// </summary>
        /// <param name="zpFormat">照片格式</param>
        public string SDT_ClearZP(string zpFormat)
        {
            // Clearing is delegated with the caller's format, and the result string is returned as
            // is.
            return IdCard.IdCardApp.IdCardReader.DeletePhoto(zpFormat);

        }

        /// <summary>
        /// 清除文件，默认bmp格式
        /// </summary>
        public string SDT_ClearZP()
        {
            string zpFormat = "bmp";
            return IdCard.IdCardApp.IdCardReader.DeletePhoto(zpFormat);
        }
    }

}
