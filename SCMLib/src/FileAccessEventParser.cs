  /// <summary>
  /// Генерирует изменения на основе событий, связанных с разрешениями файла.
  /// </summary>
  sealed class FileAccessEventParser : HandleObjectEvent
  {
    protected override int ParseAccessMask(string accessMask)
    {
      return this.Parser.ParseFileAccess(accessMask);
    }
  }
