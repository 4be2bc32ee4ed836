/*
 * Caches the text of a RAPID module line by line for an editor view. SetModule resets the cache,
 * finds the module's full text range from the instructions of the main routine, and loads about
 * forty lines around the selected line. Later calls extend or refill the cache in windows of
 * twenty to forty lines as the selected line or a requested line moves beyond the cached range.
 * Lines are stored once and never overwritten, and readers take _lockObject while they read the
 * dictionary.
 */
#region IMPORT

using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using Module = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module;
using DRAVEVIO.Robotics.Paint.Logging;

#endregion

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Line numbers are 1-based throughout, and a line is only served if it is within the module
    /// range.
    /// </summary>
    internal class Lines : ILines
    {
        #region VARIABELS

        #region PRIVATE

        /// <summary>
        /// Taken from the module object; its End.Line is the last line that GetLine, GetLines and
        /// navigation will serve.
        /// </summary>
        TextRange    _moduleTextRange;
        /// <summary>
        /// The span of lines fetched so far; GetLine and navigation load more when a line falls
        /// outside it.
        /// </summary>
        TextRange    _cacheTextRange = new TextRange( 1 , 1 , 1 , 1 );
        Module       _module;
        
        /// <summary>
        /// Line number to line text, with CRLF reduced to LF and tabs replaced by spaces.
        /// </summary>
        Dictionary<int , string> _lines = new Dictionary<int , string>();
        int          _selectedLine = 1;
        /// <summary>
        /// Margin used when deciding whether to extend the cache as the selection moves.
        /// </summary>
        int          _visibleLines = 12;

        /// <summary>
        /// Nested locks on this object from the same thread, such as SetModule calling into
        /// GetTextFromController, are allowed because C# locks are re-entrant.
        /// </summary>
        object _lockObject = new object();
        #endregion

        #endregion

        #region CONSTRUCTORS

        public Lines()
        {
        }

        #endregion

        /// <summary>
        /// Must be called before text can be read; until then fetches return without loading.
        /// </summary>
        public void SetModule( Module module , int selectedLine , int visibleLines )
        {
            lock( _lockObject )
            {
                _lines.Clear();
                _selectedLine = selectedLine;
                _visibleLines = visibleLines;
                _module = module;
                Initialize();
            }
        }

        public void Clear()
        {
            lock( _lockObject )
            {
                _lines.Clear();
            }
        }

        public void UpdateSelectedLine( int selectedLine )
        {
            _selectedLine = selectedLine;
            if( SelectedLineAfterLastCacheLine() )
            {
                UpdateEndOfCacheCache();
            }
            else if( SelectedLineBeforeFirstCacheLine() )
            {
                UpdateStartOfCache();
            }
        }

        bool SelectedLineBeforeFirstCacheLine()
        {
            return _cacheTextRange.Start.Line > _selectedLine - _visibleLines && _cacheTextRange.Start.Line != 1;
        }

        bool SelectedLineAfterLastCacheLine()
        {
            return _cacheTextRange.End.Line < _selectedLine + _visibleLines && _cacheTextRange.End.CompareTo( _moduleTextRange.End ) < 0;
        }

        void Initialize()
        {
            TextRange[] moduleTextRanges =
                _module.GetRapidObjectListExt( _module.RobSymbol.Url + "/" + _module.GetMainProcName() ,
                DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.ObjectListType.Instructions );
            // Until a module range is found below, no line is known (not the previous module's).
            _moduleTextRange = new TextRange( 1 , 1 , -1 , -1 );

            // Element 1 of the instruction ranges (element 0 when main has one) is used to step
            // outward through GetObject until the enclosing module object is found, giving the
            // module's full range.
            if( moduleTextRanges != null && moduleTextRanges.Length > 0 )
            {
                TextPosition start = moduleTextRanges[ moduleTextRanges.Length > 1 ? 1 : 0 ].Start;
                RobObject obj = null;
                // Steps outward from the instruction's position until an object of type Module is
                // found.
                obj = _module.GetObject( start , Destination.Front );
                if( obj != null )
                {
                    if( obj.ObjectType != RobObjectType.Module )
                    {
                        obj = _module.GetObject( start , Destination.Back ) ?? obj;
                    }

                    if( obj.ObjectType != RobObjectType.Module )
                    {
                        obj = _module.GetObject( obj.TextRange.Start , Destination.Front ) ?? obj;
                    }

                    // Neither direction reached the module object, so initialization stops with an
                    // exception.
                    if( obj.ObjectType != RobObjectType.Module )
                    {
                        throw new Exception( "Could not find module robObject" );
                    }

                    _moduleTextRange = obj.TextRange;
                }
                else
                {
                    _moduleTextRange = new TextRange( 1 , 1 , -1 , -1 );
                }
            }

            // Fills the first window around the selected line once the module range is known.
            GetTextFromController();
        }

        void UpdateStartOfCache()
        {
            TextRange getRange = new TextRange(
                _cacheTextRange.Start.Line - 40
                , 1
                , _cacheTextRange.Start.Line
                , 1 );

            if( getRange.Start.Line < 1 )
            {
                getRange.Start.Line = 1;
            }

            GetTextFromController( getRange );
        }

        /// <summary>
        /// Fetches the 40 lines that follow the current cache end.
        /// </summary>
        void UpdateEndOfCacheCache()
        {
            TextRange getRange = new TextRange(
                _cacheTextRange.End.Line + 1
                , 1
                , _cacheTextRange.End.Line + 40
                , -1 );

            GetTextFromController( getRange );
        }

        void UpdateCache( TextPosition start )
        {
            TextRange getRange = new TextRange(
                  start.Line - 20
                , 1
                , start.Line + 20
                , -1 );

            if( getRange.Start.Line < 1 )
            {
                getRange.Start.Line = 1;
            }

            GetTextFromController( getRange );
        }

        /// <summary>
        /// Resets the cached range itself, so it must run only when the cache is being rebuilt.
        /// </summary>
        void GetTextFromController()
        {
            int minLine = _selectedLine - 20;
            int maxLine = _selectedLine + 20;

            if( minLine < 1 )
            {
                maxLine -= minLine;
                minLine = 1;
            }

            TextRange range = new TextRange( minLine , 1 , maxLine , -1 );

            _cacheTextRange = range;

            GetTextFromController( range );
        }

        void GetTextFromController( TextRange getRange )
        {
            if( _module == null )
            {
                return;
            }

            // When the requested range lies wholly before or after the cached range, the region
            // near its far edge is loaded first through UpdateCache, which comes back here with
            // its own range.
            if( _cacheTextRange.Start.CompareTo( getRange.End ) > 0 )
            {
                UpdateCache( new TextPosition( getRange.End.Line + 10 , 1 ) );
            }
            if( _cacheTextRange.End.CompareTo( getRange.Start ) < 0 )
            {
                UpdateCache( new TextPosition( getRange.Start.Line - 10 , 1 ) );
            }

            RobRetrievalStatus rrs = RobRetrievalStatus.Successful;
            // The controller may change getRange to what it actually returned, so the adjusted
            // range is used below.
            string cachedListing = _module.GetText( ref getRange , ref rrs );


            // Any status other than the three accepted ones stops loading with an exception.
            if( rrs != RobRetrievalStatus.Range_EntireRanageRetrieved &&
                rrs != RobRetrievalStatus.Successful &&
                rrs != RobRetrievalStatus.Range_PartialRangeRetrieved )
            {
                throw new Exception( "This should not happen, Batman" );
            }

            cachedListing = cachedListing.Replace( "\r\n" , "\n" ).Replace( '\t' , ' ' );
            // When the returned range ends at column 0, the last character of the text is dropped
            // and the range end moves back one line.
            if( getRange.End.Column == 0 )
            {
                cachedListing = cachedListing.Substring( 0 , cachedListing.Length - 1 );
                getRange.End.Column = -1;
                getRange.End.Line--;
            }

            lock( _lockObject )
            {
                // Merges the fetched range into the cached range.
                _cacheTextRange.Union( getRange );
                int line = getRange.Start.Line;
                foreach( string lineOfText in cachedListing.Split( '\n' ) )
                {
                    // Lines already cached keep their text; only new line numbers are added.
                    if( !_lines.ContainsKey( line ) )
                    {
                        _lines.Add( line , lineOfText );
                    }
                    line++;
                }
            }
        }

        /// <summary>
        /// Searches for the next position that is not a space, tab, backslash, comma or semicolon;
        /// example: Right from column 1 of "  MoveL p1;" returns column 3.
        /// </summary>
        public TextPosition GetPositionOfSignificantText( TextPosition start , NavigationDirection direction )
        {
            if( !_cacheTextRange.Contains( start ) )
            {
                UpdateCache( start );
            }

            int lineNumber = start.Line;
            // Columns in TextPosition are 1-based; charNumber is a 0-based index into the line.
            int charNumber = start.Column - 1;
            int lineInc = 1;
            int charInc = 1;

            // Up, ShiftUp and Left walk back through lines; only Left also scans backwards within
            // a line, starting one character before the given column. Every other direction scans
            // forward.
            switch( direction )
            {
                case NavigationDirection.Up:
                case NavigationDirection.ShiftUp:
                case NavigationDirection.Left:
                    lineInc = -1;
                    if( direction == NavigationDirection.Left )
                    {
                        charInc = -1;
                        charNumber--;
                    }
                    break;
            }
            string lineText;
            lock( _lockObject )
            {
                while( lineNumber <= _moduleTextRange.End.Line && lineNumber >= 1 )
                {
                    // Get the line
                    lineText = GetLine( lineNumber );
                    while( charNumber < lineText.Length && charNumber >= 0 )
                    {
                        if( lineText[ charNumber ] != ' ' &&
                            lineText[ charNumber ] != '\t' &&
                            lineText[ charNumber ] != '\\' &&
                            lineText[ charNumber ] != ',' &&
                            lineText[ charNumber ] != ';' )
                        {
                            return new TextPosition( lineNumber , charNumber + 1 );
                        }
                        charNumber += charInc;
                    }

                    // When moving left, the scan of the previous line starts at its last
                    // character; in all other cases the next line is scanned from its first
                    // character.
                    if( direction == NavigationDirection.Left && lineNumber + lineInc >= 1 )
                    {
                        // String to the end of the previouse line
                        charNumber = GetLine( lineNumber + lineInc ).Length - 1;
                    }
                    else
                    {
                        charNumber = 0;
                    }
                    lineNumber += lineInc;
                }
            }

            return new TextPosition( lineNumber , charNumber + 1 );
        }

        public string GetText( TextRange textRange )
        {
            StringBuilder rtn = new StringBuilder();
            string line = GetLine( textRange.Start.Line );

            // On a single line the end is cut first, so the start offset still counts from the
            // line's beginning.
            if( ( textRange.End.Line - textRange.Start.Line ) == 0 )
            {
                line = line.Substring( 0 , textRange.End.Column );
            }

            rtn.AppendLine( line.Substring( textRange.Start.Column - 1 ) );

            // Inner lines are copied whole; the last line is cut at the end column below.
            for( int lineNumber = textRange.Start.Line + 1; lineNumber <= ( textRange.End.Line - 1 ); lineNumber++ )
            {
                rtn.AppendLine( GetLine( lineNumber ) );
            }

            if( ( textRange.End.Line - textRange.Start.Line ) > 0 )
            {
                line = GetLine( textRange.End.Line );
                rtn.AppendLine( line.Substring( 0 , textRange.End.Column ) );
            }

            return rtn.ToString();
        }

        /// <summary>
        /// Loads a window around the line first if it is outside the cached range, then returns
        /// null for lines outside the module or not in the cache, logging a warning in the latter
        /// case.
        /// </summary>
        public string GetLine( int lineNumber )
        {
            if( !_cacheTextRange.Contains( new TextPosition( lineNumber , 1 ) ) )
            {
                UpdateCache( new TextPosition( lineNumber , 1 ) );
            }

            if( lineNumber < 1 || lineNumber > _moduleTextRange.End.Line )
            {
                return null;
            }
            lock( _lockObject )
            {
                if( _lines.ContainsKey( lineNumber ) )
                {
                    return _lines[ lineNumber ];
                }
                else
                    Log.Msg( Log.Severity.WARNING , "Indexer: " + lineNumber.ToString() + " out of bounds! ( " + _lines.Count.ToString() + " )" );
            }
            return null;
        }

        public string[] GetLines( int topLine , int lines )
        {
            List<string> textLines = new List<string>();
            int line = topLine;

            if( line < 0 )
            {
                return textLines.ToArray();
            }
            lock( _lockObject )
            {
                for( int lineNumber = line; lineNumber < ( line + lines ) && lineNumber <= _moduleTextRange.End.Line; lineNumber++ )
                {
                    textLines.Add( GetLine( lineNumber ) );
                }
            }
            return textLines.ToArray();
        }

        public TextRange GetModuleTextRange()
        {
            return _moduleTextRange;
        }
    }
}
