namespace PritaTec.Model.DTO
{
    /// <summary>
    /// Los seis dígitos del código de un solo uso, uno por casilla.
    /// </summary>
    public class OTP_DTO
    {
        public string C1 { get; set; }
        public string C2 { get; set; }
        public string C3 { get; set; }
        public string C4 { get; set; }
        public string C5 { get; set; }
        public string C6 { get; set; }
    }
}
