using System;
using System.IO;
using SCMLib.EventAnalysis.Streams;

  /// <summary>
	/// Хранит значение в сжатом виде.
	/// </summary>
	sealed class CompressedBinaryStore<T>: IDisposable
	{
		MemoryStream _slice;
		int _worksize;
		int _prevsize;
		MemoryStream _data;
		BlockInfo _index;
		int _item_pos;
		int _item_size;
		BinaryProvider<T> _provider;
		bool _has_state = false;
			
		T _state;

    public CompressedBinaryStore(T start)
		{
			_state = start;
		}
    /// <summary>
    /// Возвращает указатель, указывающий, что значение сжато.
    /// </summary>
    /// <returns><c>true</c> если значение сжато, иначе <c>false</c>.</returns>
    public bool IsCompressed()
		{
			return _has_state;
		}

    /// <summary>
    /// Добавить поток изменений.
    /// </summary>
    /// <param name="storage">Хранилище изменений</param>
    /// <param name="item">Параметры изменений</param>
    /// <param name="position">Указатель на изменения</param>
    /// <param name="slice">Слепок</param>
    /// <param name="prevsize">Размер слепка (до сжатия)</param>
    /// <param name="worksize">Размер слепка</param>
    /// <param name="cmp">Класс для манипулирования потоками данных</param>
    /// <param name="provider">Бинарный делегат обработчика</param>
    public void DeflateInto(MemoryStream storage, BlockInfo item,ref int position, MemoryStream slice, int prevsize, int worksize, ICSharpCode.SharpZipLib.Zip.Compression.Deflater cmp, BinaryProvider<T> provider)
		{
      _slice = slice;
      _data = storage;
			_worksize = worksize;
			_prevsize = prevsize;
			_provider = provider;

      byte[] entry = provider.ToByteArray(_state);
			_item_size = entry.Length;
			_item_pos = position;
			position += _item_size;
      cmp.SetInput(entry);
			cmp.SetStrategy(ICSharpCode.SharpZipLib.Zip.Compression.DeflateStrategy.Default);
			cmp.Flush();
      byte[] buffer = new byte[1024];
			_index = item;
			while(true)
			{
				int len = cmp.Deflate(buffer);
				if (len == 0)
					break;
				storage.Write(buffer, 0, len);
				item.zy += len;
			}
			_has_state = true;
			_state = default(T);
		}

    /// <summary>
    /// Возвращает значение.
    /// </summary>
    /// <returns>Значение</returns>
    public T GetValue()
		{
      if (_has_state)
				return InflateState();
      return this._state;
		}


    /// <summary>
    /// Возвращает размер сжатых данных.
    /// </summary>
    /// <returns></returns>
    public int GetCompressedLength()
		{
			return _index.zy;
		}

    private T InflateState()
		{
			ICSharpCode.SharpZipLib.Zip.Compression.Inflater iq = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater();
      iq.SetInput(this._data.GetBuffer(), _index.zx, _index.zy);
      byte[] out_buf = new byte[this._item_pos + this._item_size];
      MemoryStream inbuf = new MemoryStream();
			do
			{
				int n = iq.Inflate(out_buf);
				if (iq.IsNeedingDictionary)
				{
					iq.SetDictionary(this._slice.GetBuffer(), _prevsize, _worksize);
				}
				else if (n == 0)
					break;
				inbuf.Write(out_buf, 0, n);
			}
			while(inbuf.Position < this._item_pos + this._item_size);
			return _provider.FromByteArray(inbuf.GetBuffer(), _item_pos, _item_size);
		}
    /// <summary>
    /// Освобождает объект <see cref="CompressedBinaryStore{T}"/>.
    /// </summary>
		public void Dispose()
		{
      if (this._slice != null)
        this._slice.Dispose();
      if(_data!=null)
        this._data.Dispose();
		}
	}
