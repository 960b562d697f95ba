namespace BririRia.common.annotation {

    /// <summary>
    /// 忽略复制 在对应类中的属性添加此注解表示对应属性忽略复制
    /// </summary>
    public class IgnoreCopy : System.Attribute {

    }
}
