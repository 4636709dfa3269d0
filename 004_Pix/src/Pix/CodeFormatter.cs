/*
 * Tokenize scans the text once, picks each token's kind from its first character, and yields
 * tokens lazily. Format reads that sequence into an RTF document and writes a colour switch only
 * when the colour changes. Each branch consumes at least one character, so joining the token
 * strings gives back the input exactly. The instance holds only the HLSL-or-assembly flag, which
 * it passes to the static Tokenize.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pix
{
    /// <summary>
    /// Splits shader source (HLSL, or shader assembly) into tokens, and colours it as RTF for the debugger's source view:
    /// comments green, keywords blue (HLSL words; in assembly the instruction that opens a line), strings dark red.
    /// </summary>
    public class CodeFormatter
    {
        public enum TokenType { Comment, EndOfLine, WhiteSpace, Keyword, Identifier, Number, String, Other }

        public class Token
        {
            public TokenType Type;
            public string String;

            public Token( TokenType type, string text )
            {
                Type = type;
                String = text;
            }
        }

        static readonly string[] HLSLKeywords = {
            "bool", "int", "uint", "half", "float", "double", "float2", "float3", "float4", "float3x3", "float4x4", "half2", "half3",
            "half4", "int2", "int3", "int4", "matrix", "vector", "void", "return", "if", "else", "for", "while", "do", "break",
            "continue", "discard", "struct", "typedef", "uniform", "static", "const", "in", "out", "inout", "true", "false",
            "sampler", "sampler2D", "sampler3D", "samplerCUBE", "texture", "register" };

        private bool _IsHLSL;

        public CodeFormatter( bool isHLSL )
        {
            _IsHLSL = isHLSL;
        }

        public string Format( string text, string path )
        {
            // Colour table entry 0 is left empty, so the indices used below are 1 black, 2 green,
            // 3 blue and 4 dark red. \fs20 means 10-point text, because RTF counts font sizes in
            // half-points.
            StringBuilder rtf = new StringBuilder( @"{\rtf1\ansi\deff0{\fonttbl{\f0\fmodern Courier New;}}" +
                @"{\colortbl;\red0\green0\blue0;\red0\green128\blue0;\red0\green0\blue255;\red128\green0\blue0;}\f0\fs20" );
            // No token maps to 0, so the first token always writes its \cf.
            int lastColor = 0;
            foreach ( Token token in Tokenize( text, _IsHLSL ) )
            {
                int color = token.Type == TokenType.Comment ? 2 : token.Type == TokenType.Keyword ? 3 : token.Type == TokenType.String ? 4 : 1;
                if ( color != lastColor )
                    rtf.Append( @"\cf" ).Append( lastColor = color ).Append( ' ' );
                foreach ( char c in token.String )
                {
                    // Dropping CR and turning LF into \par gives one break per CRLF. Backslash and
                    // braces are escaped because RTF treats them as control characters.
                    if ( c == '\n' ) rtf.Append( "\\par\n" );
                    else if ( c == '\t' ) rtf.Append( @"\tab " );
                    else if ( c == '\\' || c == '{' || c == '}' ) rtf.Append( '\\' ).Append( c );
                    else if ( c > 127 ) rtf.Append( @"\u" ).Append( (short)c ).Append( '?' );
                    else if ( c != '\r' ) rtf.Append( c );
                }
            }
            return rtf.Append( '}' ).ToString();
        }

        public static IEnumerable<Token> Tokenize( string text, bool isHLSL )
        {
            bool lineStart = true;
            int i = 0;
            while ( i < text.Length )
            {
                int start = i;
                char c = text[i];
                TokenType type;
                if ( c == '\r' || c == '\n' )
                {
                    // CRLF is a single end-of-line token of two characters; a lone CR or LF is one
                    // character.
                    i += ( c == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ) ? 2 : 1;
                    type = TokenType.EndOfLine;
                }
                else if ( c == ' ' || c == '\t' )
                {
                    while ( i < text.Length && ( text[i] == ' ' || text[i] == '\t' ) ) i++;
                    type = TokenType.WhiteSpace;
                }
                else if ( string.CompareOrdinal( text, i, "//", 0, 2 ) == 0 || ( !isHLSL && c == ';' ) )
                {
                    while ( i < text.Length && text[i] != '\r' && text[i] != '\n' ) i++;
                    // A line comment stops before the line break, which becomes its own EndOfLine
                    // token. In assembly, ';' also opens a line comment.
                    type = TokenType.Comment;
                }
                else if ( isHLSL && string.CompareOrdinal( text, i, "/*", 0, 2 ) == 0 )
                {
                    int end = text.IndexOf( "*/", i + 2, StringComparison.Ordinal );
                    i = end < 0 ? text.Length : end + 2;
                    type = TokenType.Comment;
                }
                else if ( c == '"' )
                {
                    int end = text.IndexOf( '"', i + 1 );
                    // A string runs to the next double quote, which is included, or to the end of
                    // the text if no quote follows.
                    i = end < 0 ? text.Length : end + 1;
                    type = TokenType.String;
                }
                else if ( char.IsDigit( c ) )
                {
                    while ( i < text.Length && ( char.IsLetterOrDigit( text[i] ) || text[i] == '.' ) ) i++;
                    // Letters and dots continue a number, so "1.5f" and "0x1F" are single tokens,
                    // while a sign ends it.
                    type = TokenType.Number;
                }
                else if ( char.IsLetter( c ) || c == '_' )
                {
                    while ( i < text.Length && ( char.IsLetterOrDigit( text[i] ) || text[i] == '_' ) ) i++;
                    // In assembly, only the first word of a line is a keyword. For example, "  mad
                    // r0, r1" yields whitespace, then keyword "mad", then identifier "r0".
                    bool keyword = isHLSL ? Array.IndexOf( HLSLKeywords, text.Substring( start, i - start ) ) >= 0 : lineStart;
                    type = keyword ? TokenType.Keyword : TokenType.Identifier;
                }
                else
                {
                    i++;
                    type = TokenType.Other;
                }
                if ( type != TokenType.WhiteSpace )
                    lineStart = type == TokenType.EndOfLine;
                yield return new Token( type, text.Substring( start, i - start ) );
            }
        }
    }
}
