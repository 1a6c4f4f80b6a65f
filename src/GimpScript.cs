/*
 * Writes a Script-Fu program, held as a string constant, into a given GIMP scripts directory as a
 * file, and deletes that file again. Once installed, GIMP can run the program's
 * combine-images-into-layers procedure. That procedure loads a background image, adds each listed
 * image on top as a named, positioned layer, saves the result and frees the loaded images. The
 * public constants supply command-line switches, the procedure name and a quit expression that a
 * caller can join into a batch launch of GIMP. InstallScript and UninstallScript build the same
 * file path from the directory and the fixed file name, so they act on one file.
 */
using System;
using System.IO;

namespace bLADE_Screen
{
    /// <summary>
    /// Stateless holder of constants and two static helpers; nothing is instantiated and no state
    /// is kept between calls.
    /// </summary>
    class GimpScript
    {
        // constants we can use when describing how to launch gimp
        public const String RUN_GIMP_BATCH_FILE   = "-b ";
        /// <summary>
        /// Each switch constant ends in a space, so several can be joined end to end into one
        /// argument string without adding separators.
        /// </summary>
        public const String RUN_GIMP_WITHOUT_GUI  = "-i ";
        /// <summary>
        /// These GIMP switches skip loading brushes, patterns and similar data, and fonts, which
        /// the layering script does not need.
        /// </summary>
        public const String RUN_GIMP_WITHOUT_TOOLS = "--no-data --no-fonts ";

        // constants for core parts of the script we send to gimp
        public const String QUIT_GIMP_BATCH_SCRIPT  = "(gimp-quit 0)";
        /// <summary>
        /// Must match the name in the define of the second procedure inside SCRIPT, because a batch
        /// command calls the procedure by this name.
        /// </summary>
        public const String SCRIPTNAME = "combine-images-into-layers";
        /// <summary>
        /// Shared by InstallScript and UninstallScript, so the file that is deleted is the same one
        /// that was written.
        /// </summary>
        private const String SCRIPTFILENAME = "bladescreen.scm";
        /// <summary>
        /// The caller passes an output path, a background image path, a layer count N and a flat
        /// list of 5×N items. Each group of five is a file path, an x offset, a y offset, a layer
        /// name and a visibility flag, where 0 hides the layer. For two layers, N is 2 and the list
        /// holds 10 items. The loop reads five items, calls import-my-layer, then drops those five
        /// items and decrements N. Each new layer is inserted at position -1, and gimp-file-save
        /// picks the output format from the file name's extension.
        /// </summary>
        private const String SCRIPT = @";
; bLADE Screen - Script-Fu script for creating multi-layered desktop images
;
;  Jon Smith (http://author.example/blog)
;    29-Mar-2009
; 

; 
; function which takes a multi-layered image (gimp format), and a description of 
;  a single single-layer image (any format). the function copies the single 
;  layer from the single-layered image, and copies it on top of the 
;  multi-layered image into a new layer.
;
; parameters:
;   destinationimage       - multi-layered image we are adding to
;   newlayerimagefilepath  - full path to an image file containing the image we
;                             want to add as a layer in the multi-layered 
;                             destination image
;   newlayername           - the name to give the new layer we create
;   newlayerx              - the x coordinate to move the new layer to
;   newlayery              - the y coordinate to move the new layer to
;   newlayervis            - if 0, the new layer should be made invisible
;                            if 1, the new layer should be left visible
;
(define (import-my-layer destinationimage newlayerimagefilepath newlayername newlayerx newlayery newlayervis)
    (let*
        (
            ; 
            ; load the new layer image from file
            (newlayerimage
                (car
                    (gimp-file-load
                            RUN-NONINTERACTIVE
                            newlayerimagefilepath
                            newlayerimagefilepath
                    )
                )
            )

            ;
            ; get the drawable from the image file - assuming that the one 
            ;  active layer contains the drawable we want
            (newlayerdrawable
                (car
                    (gimp-image-get-active-layer
                            newlayerimage
                    )
                )
            )

            ;
            ; a layer from one image cannot be added to another image, so we
            ;  copy the drawable ready for use in the intended destination image
            (newlayercopy
                (car
                    (gimp-layer-new-from-drawable
                            newlayerdrawable
                            destinationimage
                    )
                )
            )
        )

        ;
        ; add the copied layer to the destination image
        (gimp-image-add-layer
                destinationimage
                newlayercopy
                -1
        )

        ; 
        ; rename the layer with the provided name
        (gimp-drawable-set-name
                newlayercopy 
                newlayername
        )

        ;
        ; move the layer to the provided coordinates
        (gimp-layer-set-offsets
                newlayercopy
                newlayerx
                newlayery
        )

        ;
        ; set the visibility of the layer to the provided state
        ;  (assuming visible = TRUE by default)
        (if (= newlayervis 0)
            (gimp-drawable-set-visible 
                newlayercopy
                FALSE
            )
        )

        ;
        ; clean-up - we no longer need the image in gimp
        (gimp-image-delete 
                newlayerimage
        )
    )
)

; 
; function which takes a list of image files, and combines them into a single
;  gimp xcf image file made up of layers - where each original image makes up
;  it's own layer in the output image
;
; parameters:
;   fileoutname         - the full path to the output xcf file created by this 
;                          function
;   backgroundimagename - the full path to the image to use as the background /
;                          lowest layer in the output xcf file
;   fileinputcount      - the number of layers to create in the output xcf file
;                          (number of layers to add on top of the background 
;                          layer, NOT including the background layer itself)
;   fileinputlist       - a list of variables describing the layers to add
;                          list should be zero or more sequences of:
;                           filename - full path to the image to add
;                           xcoord   - x coordinate for where to put the image
;                           ycoord   - y coordinate for where to put the image
;                           caption  - string to use as the name for the layer
;      
(define (combine-images-into-layers fileoutname backgroundimagename fileinputcount fileinputlist)
    (let* 
        (
            ;
            ; define backgroundimage
            ; - which we get by loading it from the background image file
            (backgroundimage 
               (car 
                    (gimp-file-load 
                            RUN-NONINTERACTIVE 
                            backgroundimagename 
                            backgroundimagename
                    )
                )
            )

            ;
            ; define a drawable element 
            ; - which we get by getting the active layer from our image
            (drawable 
                (car 
                    (gimp-image-get-active-layer 
                            backgroundimage
                    )
                )
            )

            ;
            ; define loop variables - variables that we will get out of the 
            ;  fileinputlist list
            (nextImageFileName)
            (nextImageX)
            (nextImageY)
            (nextImageCaption)
            (nextImageVisible)
        )

        ;
        ; loop through the fileinputlist list of variables
        ;  - fileinputcount tells us how many times to loop
        (while (> fileinputcount 0)

            ;
            ; get each of the variables in turn
            (set! nextImageFileName (car fileinputlist))
            (set! nextImageX        (car (cdr fileinputlist)))
            (set! nextImageY        (car (cdr (cdr fileinputlist))))
            (set! nextImageCaption  (car (cdr (cdr (cdr fileinputlist)))))
            (set! nextImageVisible  (car (cdr (cdr (cdr (cdr fileinputlist))))))

            ;
            ; add the next image described in these variables as a new layer
            ;  on top of the background image
            (import-my-layer 
                    backgroundimage 
                    nextImageFileName 
                    nextImageCaption 
                    nextImageX 
                    nextImageY 
                    nextImageVisible
            )

            ;
            ; prepare for next iteration - remove the variables just used from
            ;  the top of the list and decrement the counter
            (set! fileinputlist     (cdr (cdr (cdr (cdr (cdr fileinputlist))))))
            (set! fileinputcount    (- fileinputcount 1))
        )

        ;
        ; save the completed image to a file
        (gimp-file-save 
                RUN-NONINTERACTIVE 
                backgroundimage 
                drawable 
                fileoutname 
                fileoutname
        )

        ;
        ; clean-up - we no longer need the image in gimp
        (gimp-image-delete 
                backgroundimage
        )
    )
)";

        /// <summary>
        /// Exceptions are not caught here, unlike in UninstallScript. A missing directory or a
        /// write failure therefore reaches the caller, which keeps GIMP from being launched against
        /// a script that is not there.
        /// </summary>
        public static void InstallScript(String scriptsdir)
        {
            // Plain concatenation with the platform separator. A scriptsdir that already ends in a
            // separator yields a doubled separator.
            String scriptfile = scriptsdir + Path.DirectorySeparatorChar
                              + SCRIPTFILENAME;

            // write out the script we want gimp to run
            StreamWriter scriptout = new StreamWriter(scriptfile);
            // This StreamWriter constructor truncates any existing file of the same name, so
            // reinstalling replaces the old script instead of appending to it.
            scriptout.Write(SCRIPT);
            scriptout.Flush();
            // Closing releases the file handle so that GIMP can open and read the script while
            // scanning its scripts directory.
            scriptout.Close();
        }

        /// <summary>
        /// Removal is best effort: a failure is only reported and never rethrown, so cleanup cannot
        /// abort the caller.
        /// </summary>
        public static void UninstallScript(String scriptsdir)
        {
            try
            {
                // File.Delete does not throw when the file is already absent. The catch handles
                // cases such as a missing directory or denied access.
                File.Delete(scriptsdir + Path.DirectorySeparatorChar
                        + SCRIPTFILENAME);
            }
            catch (Exception e)
            {
                // Only the exception message is printed, without the path or the exception type.
                Console.WriteLine("WARNING: " + e.Message);
            }
        }
    }
}
