namespace sellavio
{
    public class ResultCode
    {
        public int code;
        public ResultCode() { }
        public ResultCode(int code) { this.code = code; }
    }
    public class ResultMsg : ResultCode
    {
        public string msg;
        public ResultMsg() : base() { }
        public ResultMsg(int code, string msg) : base(code) { this.msg = msg; }
        /// <summary>
        /// E.g. code 0 and msg "ok" give "0, ok"; a null msg leaves "0, ".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", this.code, this.msg);
        }
    }
}
