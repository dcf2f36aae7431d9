/*
 * Lists the distinct act titles stored in a Lucene index on disk, for use as suggestions. The
 * reader opens on first use and is replaced by a newer one when the index has changed. The title
 * list is read once and cached. ReleaseReader closes the reader and directory and clears the
 * cache, so the next request reopens the index and rereads the titles. The _gate lock keeps
 * reading and releasing from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talromex.Utilities;
using Lucene.Net.Index;
using Lucene.Net.Store;

namespace Talromex.Services;

public sealed class ActIndexService : IActIndexService, IDisposable
{
    // The index stores a column's value only in its "_raw" field.
    private const string ActTitleField = "tblact.act_Title_raw";

    private readonly IExceptionLogger _logger;
    private Lucene.Net.Store.Directory? _directory;
    private DirectoryReader? _reader;
    private readonly object _gate = new();
    private IReadOnlyList<string>? _titleCache;

    public ActIndexService(IExceptionLogger logger) => _logger = logger;

    /// <summary>
    /// True only when the folder holds a segments file, which a committed Lucene index has.
    /// </summary>
    public bool IndexExists =>
        System.IO.Directory.Exists(AppConstants.ActsIndexPath) &&
        System.IO.Directory.EnumerateFiles(AppConstants.ActsIndexPath, "segments*").Any();

    public IReadOnlyList<string> GetActTitleSuggestions()
    {
        if (_titleCache is not null) return _titleCache;
        // The empty result is cached too, so an index built later is not seen until ReleaseReader
        // clears the cache.
        if (!IndexExists) return _titleCache = Array.Empty<string>();

        var titles = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        var fields = new HashSet<string> { ActTitleField };

        lock (_gate)
        {
            try
            {
                var reader = GetReader();
                // This is null when the index has no deletions, and then every document below
                // MaxDoc is read.
                var liveDocs = MultiFields.GetLiveDocs(reader);
                for (var doc = 0; doc < reader.MaxDoc; doc++)
                {
                    if (liveDocs is not null && !liveDocs.Get(doc)) continue;
                    var value = reader.Document(doc, fields).Get(ActTitleField);
                    if (!string.IsNullOrWhiteSpace(value) && value != "System.Byte[]")
                        titles.Add(value.Trim());
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(ActIndexService));
            }
        }

        // After an error, the titles gathered so far are cached and returned.
        return _titleCache = titles.ToList();
    }

    /// <summary>
    /// Runs under _gate. OpenIfChanged returns null when nothing has changed, and otherwise a new
    /// reader, in which case the old one is disposed.
    /// </summary>
    private DirectoryReader GetReader()
    {
        _directory ??= FSDirectory.Open(AppConstants.ActsIndexPath);

        if (_reader is null)
        {
            _reader = DirectoryReader.Open(_directory);
            return _reader;
        }

        var changed = DirectoryReader.OpenIfChanged(_reader);
        if (changed is not null)
        {
            _reader.Dispose();
            _reader = changed;
        }

        return _reader;
    }

    public void ReleaseReader()
    {
        lock (_gate)
        {
            // Each close has its own try, so a failure closing the reader still closes the
            // directory. Both fields are nulled either way.
            try { _reader?.Dispose(); } catch (Exception ex) { _logger.Log(ex, nameof(ActIndexService)); }
            finally { _reader = null; }

            try { _directory?.Dispose(); } catch (Exception ex) { _logger.Log(ex, nameof(ActIndexService)); }
            finally { _directory = null; }

            _titleCache = null;
        }
    }

    public void Dispose()
    {
        try
        {
            _reader?.Dispose();
            _directory?.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(ActIndexService));
        }
    }
}
