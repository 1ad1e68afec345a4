/*
 * Maps configuration text onto the DataType and HslCommunication DataFormat enums, falling back to
 * a fixed default instead of throwing when the text doesn't parse.
 */
using HslCommunication;
using HslCommunication.Core;
using System;

namespace IxbeVex
{
    public class DataTypeHelper
    {

        public static DataType GetDataTypeFromString(string datatype)
        {
            try
            {
                // The parse ignores case, so "uint16" and "UInt16" both match; an unknown, empty
                // or null name throws and is logged below.
                return (DataType)Enum.Parse(typeof(DataType), datatype, true);
            }
            catch (Exception ree)
            {
                MyLogger.Error(ree.Message);
            }

            return DataType.UInt16;
        }

        public static HslCommunication.Core.DataFormat GetDataFormatFromString(string dataFormat)
        {
            try
            {
                return (HslCommunication.Core.DataFormat)Enum.Parse(typeof(HslCommunication.Core.DataFormat), dataFormat, true);
            }
            catch (Exception ee)
            {
                MyLogger.Error(ee.Message);
            }

            // Format names that can't be parsed end up as CDAB byte order.
            return HslCommunication.Core.DataFormat.CDAB;
        }

        /// <summary>
        /// 把OPC DA 数据类型 转换为 PS数据类型
        /// </summary>
        /// <param name="scr"></param>
        /// <returns></returns>
        public static DataType ConvertOpcDaDataType2PS(string scr)
        {
            // Only two names are recognised; anything else, such as "int32", becomes UInt16.
            switch (scr.ToLower())
            {
                case "uint16":
                    return DataType.UInt16;
                case "uint8":
                    return DataType.Byte;
                default:
                    return DataType.UInt16;
            }
        }
    }
}
