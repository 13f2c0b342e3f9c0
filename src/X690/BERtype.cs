namespace X690 {
  /// <summary>
  /// X.690 tag classes. The values 0 to 3 fit the two class bits of an identifier octet.
  /// </summary>
  public enum BERtype {
    Universal = 0,
    Application = 1,
    Context = 2,
    Private = 3
  } // enum BERtype
} // namespace X690
